using UnityEngine;
 
/// <summary>
/// Real weathers start at 1: the sprite arrays are indexed by value - 1, and 祈雨 draws 3 or 4
/// (rain or heavy rain). NONE asks UpdateWeather for a random weather.
/// </summary>
public enum WEATHER {
    NONE = 0,
    FINE = 1,
    CLOUD = 2,
    RAIN = 3,
    HEAVYRAIN = 4,
}
