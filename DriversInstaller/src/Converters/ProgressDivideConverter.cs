namespace DriversInstaller.Converters
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Конвертер из процентов в проценты, делённые на 100.
    /// </summary>
    public sealed class ProgressDivideConverter : ConverterBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressDivideConverter"/> class.
        /// </summary>
        public ProgressDivideConverter()
        {
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is double)
            {
                var progress = (double)value;

                // 45.0 becomes 0.45, the 0–1 scale used by taskbar progress. Non-double input,
                // such as a boxed int, yields 0.
                return progress * 0.01;
            }

            return 0;
        }
    }
}
