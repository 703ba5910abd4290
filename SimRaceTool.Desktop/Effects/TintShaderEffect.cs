/*
 * WPF pixel-shader effect that tints the element it is applied to. The rendered element is passed
 * as sampler 0 and the Tint color as shader constant register 0. The shader is loaded from the
 * Effects/TintShaderEffect.ps pack resource, and if creating it throws, an empty PixelShader is
 * used instead.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace SimRaceTool.Desktop.Effects
{
    internal class TintShaderEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(TintShaderEffect), 0);
        /// <summary>
        /// Defaults to white; the callback copies each change into register 0, so a new tint
        /// reaches the shader without rebuilding the effect.
        /// </summary>
        public static readonly DependencyProperty TintProperty = DependencyProperty.Register("Tint", typeof(Color), typeof(TintShaderEffect), new UIPropertyMetadata(Colors.White, PixelShaderConstantCallback(0)));

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public Color Tint
        {
            get { return (Color)GetValue(TintProperty); }
            set { SetValue(TintProperty, value); }
        }

        public TintShaderEffect()
        {
            try
            {
                PixelShader = new PixelShader() { UriSource = new Uri("pack://application:,,,/Effects/TintShaderEffect.ps") };
            }
            catch
            {
                PixelShader = new PixelShader();
            }

            // Pushes the current values once, because the callbacks fire only on change and the
            // defaults would otherwise never reach the shader.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(TintProperty);
        }
    }
}
