namespace SimRaceTool.SDK
{
    /// <summary>
    /// 电机参数模型类 Motor parameters model class
    /// </summary>
    public class MotorParameters
    {
        /// <summary>
        /// 修改方向盘最大旋转角(默认值: 900）Modify the steering wheel maximum rotation angle (default: 900)
        /// </summary>
        public int MaxAngle { get; set; }

        /// <summary>
        /// 修改游戏扭矩强度(默认值: 100) Modify game torque strength (default: 100)
        /// </summary>
        public int ForceFeedbackGain { get; set; }

        /// <summary>
        /// 修改游戏弹簧增益(默认值: 100) Modify game spring gain (default: 100)
        /// </summary>
        public int GameSpringGain { get; set; }

        /// <summary>
        /// 修改游戏阻尼增益(默认值: 100) Modify game damping gain (default: 100)
        /// </summary>
        public int GameDamperGain { get; set; }

        /// <summary>
        /// 修改游戏正弦增益(默认值: 100) Modify game sine gain (default: 100)
        /// </summary>
        public int GameSineGain { get; set; }

        /// <summary>
        /// 修改游戏 constant gain (默认值: 100) Modify game constant gain (default: 100)
        /// </summary>
        public int GameConstantGain { get; set; }

        /// <summary>
        /// 修改电机最大扭矩(默认值: 450) Modify motor maximum torque (default: 450)
        /// </summary>
        public int MaxTorque { get; set; }

        /// <summary>
        /// 修改电机最大转速(默认值：10000) Modify the maximum motor speed (default: 10000)
        /// </summary>
        public int MaxRPM { get; set; }

        /// <summary>
        /// 修改机械弹簧增益(默认值: 100) Modify mechanical spring gain (default: 100)
        /// </summary>
        public int MachineSpringGain { get; set; }

        /// <summary>
        /// 修改机械阻尼增益(默认值: 100) Modify mechanical damping gain (default: 100)
        /// </summary>
        public int MachineDamperGain { get; set; }

        /// <summary>
        /// 修改负载感应(默认值: 100) Modify load sense (default: 100)
        /// </summary>
        public int LoadSense { get; set; }

        /// <summary>
        /// 修改惯性增益(默认值: 100) Modify inertial gain (default: 100)
        /// </summary>
        public int InertiaGain { get; set; }

        /// <summary>
        /// 设定力反馈反转(默认值： 0）Set force feedback inversion (default: 0)
        /// </summary>
        public int ForceFeedbackReverse { get; set; }

        /// <summary>
        /// 切换锁力增益(Forza专用，默认值： 0）Toggle lock force gain (for Forza, default: 0)
        /// </summary>
        public int LockForceGain { get; set; }

        /// <summary>
        /// 切换离手保护(默认值： 0）Toggle hands-off protection (default: 0)
        /// </summary>
        public int HandFreeProtect { get; set; }
    }
}
