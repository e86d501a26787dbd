/*
 * Holds a weight reading as a string, not a number.
 */
namespace ralnoTia.Models
{
    public class WeightScaleMode
    {
        public string Weight { get; set; }
    }
}
