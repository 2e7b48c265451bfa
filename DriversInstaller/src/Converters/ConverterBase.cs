namespace DriversInstaller.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows.Markup;

    /// <summary>
    /// The base class for all converters.
    /// </summary>
    public abstract class ConverterBase : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConverterBase"/> class.
        /// </summary>
        protected ConverterBase()
        {
        }

        /// <summary>
        /// Returns itself as the static resource. This allows converter classes to
        /// be used as resources without manual instantiation in XAML.
        /// </summary>
        /// <param name="serviceProvider">Service provider for the markup.</param>
        /// <returns>Itself.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance lets XAML use a converter inline as a markup extension, with
            // no declared resource. Each such usage creates its own instance.
            return this;
        }

        /// <summary>
        /// When implemented in a derived class, converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public abstract object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);

        /// <summary>
        /// When implemented in a derived class, converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // UnsetValue tells the binding that no value is produced. Two-way bindings then leave
            // the source untouched unless a derived class overrides this.
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
