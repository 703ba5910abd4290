/*
 * Holds plain data shapes: a version record with several message texts and default values, and two
 * SqlSugar entity classes for single and combined configurations, each keyed by an
 * auto-incremented Id.
 */
using SqlSugar;

namespace SimRaceTool.Desktop.Models
{
    internal class AppVersion
    {
        public string Version { get; set; } = "0.0.0.0";
        public string CreateData { get; set; } = "2024.10.24";
        public string Message { get; set; } = string.Empty;
        public string MessageEn { get; set; } = string.Empty;
        public string MessagePl { get; set; } = string.Empty;
        public string MessagePt { get; set; } = string.Empty;
        public string MessageRu { get; set; } = string.Empty;
    }

    internal class ComboConfigModel
    {
        /// <summary>
        /// In SqlSugar, marks Id as the primary key whose value the database generates on insert.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        /// <summary>
        /// Stored as a long number rather than a date type, so any conversion to a readable time
        /// happens where the value is read or written.
        /// </summary>
        public long ModifyDate { get; set; }
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Groups a paired Cid and Pid value for each of the motor, wheel and pedals parts of one
        /// combination.
        /// </summary>
        public int MotorCid { get; set; }
        public int WheelCid { get; set; }
        public int PedalsCid { get; set; }
        public int MotorPid { get; set; }
        public int WheelPid { get; set; }
        public int PedalsPid { get; set; }
    }

    internal class ConfigModel
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public int Type { get; set; }
        public long ModifyDate { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public int ProductId { get; set; }
        public bool IsDefault { get; set; }
    }
}
