/*
 * A ShaderEffect whose instances all share one frozen PixelShader built once in the static
 * constructor, exposing sampler register 0 as the Input brush.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Valrolor.UserInterfaceToolkit.WPF
{
    public class GrayscaleEffect : ShaderEffect
    {
        static PixelShader pixelShader;

        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(GrayscaleEffect), 0);

        static GrayscaleEffect()
        {
            pixelShader = new PixelShader();
            // Freezing lets this single shader object be shared by every instance.
            pixelShader.Freeze();
        }

        public GrayscaleEffect()
        {
            this.PixelShader = pixelShader;
            // Pushes the current Input value into sampler register 0 so it applies before any
            // later property change.
            UpdateShaderValue(InputProperty);
        }

        public Brush Input
        {
            get { return ((Brush)(GetValue(InputProperty))); }
            set { SetValue(InputProperty, value); }
        }
    }
}
