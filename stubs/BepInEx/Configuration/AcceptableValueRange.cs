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
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public virtual T MinValue { get; }

        public virtual T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override bool IsValid(object value)
        {
            return MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;
        }

        public override string ToDescriptionString()
        {
            return "# Acceptable value range: From " + Convert.ToString(MinValue, CultureInfo.InvariantCulture)
                + " to " + Convert.ToString(MaxValue, CultureInfo.InvariantCulture);
        }
    }
}
