/*
 * Maps fuel and plug enum values to their localized display texts and back. Each direction is
 * written separately: a switch turns an enum into text, and a dictionary keyed by the same
 * resource strings turns text back into an enum. Adding a value therefore needs both places
 * updated for the round trip to hold.
 */
using System.Collections.Generic;

using TALNENOR.Content.Translations;
using TALNENOR.Models.Enum;

namespace TALNENOR.ViewModels.Extensions
{
    public static class CarSelectionExtension
    {
        /// <summary>
        /// Built once, when the class is first used, from the resource texts current at that
        /// moment. Two resources with equal text would make this initializer throw.
        /// </summary>
        private static Dictionary<string, FuelType> Fuel = new Dictionary<string, FuelType>()
        {
            { Resources.Car_FuelType_Diesel, FuelType.Diesel },
            { Resources.Car_FuelType_E85, FuelType.E85 },
            { Resources.Car_FuelType_Electric, FuelType.Electric },
            { Resources.Car_FuelType_GPL, FuelType.LPG },
            { Resources.Car_FuelType_SP, FuelType.Petrol },
        };

        public static string FuelTypeToText(this FuelType fuelType)
        {
            switch (fuelType)
            {
                case FuelType.Diesel: return Resources.Car_FuelType_Diesel;
                case FuelType.E85: return Resources.Car_FuelType_E85;
                case FuelType.Electric: return Resources.Car_FuelType_Electric;
                case FuelType.LPG: return Resources.Car_FuelType_GPL;
                case FuelType.Petrol: return Resources.Car_FuelType_SP;
                default: return null;
            }
        }

        public static FuelType FuelTextToType(this string fuelType)
        {
            // Text that is not one of the dictionary keys throws KeyNotFoundException, and null
            // throws ArgumentNullException.
            return Fuel[fuelType];
        }

        private static Dictionary<string, PlugType> Plug = new Dictionary<string, PlugType>()
        {
            { Resources.Car_PlugType_Type2, PlugType.Type2 },
            { Resources.Car_PlugType_TypeE, PlugType.TypeE },
        };

        public static string PlugTypeToText(this PlugType plugType)
        {
            switch (plugType)
            {
                case PlugType.Type2: return Resources.Car_PlugType_Type2;
                case PlugType.TypeE: return Resources.Car_PlugType_TypeE;
                default: return null;
            }
        }

        public static PlugType PlugTextToType(this string plugType)
        {
            return Plug[plugType];
        }
    }
}
