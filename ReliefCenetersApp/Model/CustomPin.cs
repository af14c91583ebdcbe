/*
 * Xamarin.Forms.Maps Pin subclass that adds a phone string to each pin.
 */
using Xamarin.Forms.Maps;

namespace ReliefCenetersApp.Model
{
    public class CustomPin : Pin
    {
        public string phone { get; set; }
    }
}
