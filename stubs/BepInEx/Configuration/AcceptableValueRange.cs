// Stand-in for BepInEx.Configuration.AcceptableValueRange<T> (the BepInEx loader is not available here).
using System;
using System.Globalization;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Accepts values from MinValue to MaxValue; Clamp brings others to the nearer end.
    /// </summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (minValue == null) throw new ArgumentNullException(nameof(minValue));
            if (maxValue == null) throw new ArgumentNullException(nameof(maxValue));
            if (minValue.CompareTo(maxValue) > 0) throw new ArgumentException("minValue is greater than maxValue");
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        /// <summary>
        /// The ends are private here, while BepInEx's AcceptableValueRange exposes them as the
        /// public MinValue and MaxValue properties.
        /// </summary>
        private readonly T minValue;
        private readonly T maxValue;

        public override object Clamp(object value)
        {
            if (minValue.CompareTo(value) > 0) return minValue;
            if (maxValue.CompareTo(value) < 0) return maxValue;
            return value;
        }

        internal override string ToDescriptionString()
        {
            return "# Acceptable value range: From " + Convert.ToString(minValue, CultureInfo.InvariantCulture)
                + " to " + Convert.ToString(maxValue, CultureInfo.InvariantCulture);
        }
    }
}
