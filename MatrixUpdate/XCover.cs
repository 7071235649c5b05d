/*
 * Helpers for WPF brushes and for painting a status LED rectangle gray, green or red.
 */
using System.Windows.Media;
using System.Windows.Shapes;

namespace MatrixUpdate
{
    public class XCover
    {
        public static SolidColorBrush brushFromRGB(byte r, byte g, byte b) {
            // Alpha 255 makes the brush fully opaque.
            Color c1 = Color.FromArgb(255, r, g, b);
            return new SolidColorBrush(c1);
        }
        public enum LED_Status
        {
            led_default = 0,
            led_green = 1,
            led_red = 2
        }


        public static void setLedStatus(LED_Status ledst, Rectangle led)
        {

            // A null rectangle is ignored.
            if (led == null) return;

            switch (ledst)
            {
                case LED_Status.led_default:
                    {
                        led.Fill = Brushes.Gray;
                        break;
                    }

                case LED_Status.led_green:

                    // Opaque pure green is built fresh on each call.
                    Color c1 = Color.FromArgb(255, 0, 255, 0);
                    Brush brush = new SolidColorBrush(c1);
                    led.Fill = brush;
                    break;

                // A value outside these three cases leaves Fill unchanged.
                case LED_Status.led_red:
                    led.Fill = Brushes.Red;
                    break;



            }

        }
    }
}
