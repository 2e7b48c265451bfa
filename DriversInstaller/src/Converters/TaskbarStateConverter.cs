/*
 * Maps the installer's State value to a Windows taskbar progress state, so the taskbar button can
 * show a pulsing, filling, paused or error indicator as the process moves through its stages.
 */
namespace DriversInstaller.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Shell;

    public sealed class TaskbarStateConverter : ConverterBase
    {
        public TaskbarStateConverter()
        {
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a State, including null, leaves the taskbar button with no
            // progress indicator.
            if (value == null || !(value is Enums.State))
            {
                return TaskbarItemProgressState.None;
            }

            var state = (Enums.State)value;

            switch(state)
            {
                case Enums.State.Normal:
                case Enums.State.ExtractStarted:
                case Enums.State.ExtractFinished:
                case Enums.State.MsiInstallStarted:
                case Enums.State.MsiInstallFinished:
                    // These stages get a pulsing bar with no fixed fill.
                    return TaskbarItemProgressState.Indeterminate;

                case Enums.State.Downloading:
                case Enums.State.InstallationFinished:
                    return TaskbarItemProgressState.Normal;

                case Enums.State.Canceled:
                    return TaskbarItemProgressState.Paused;

                case Enums.State.ErrorDownload:
                case Enums.State.ErrorInstallation:
                case Enums.State.ErrorUnknown:
                    return TaskbarItemProgressState.Error;

                // Every declared State member is handled above, so only undeclared values, such as
                // a cast integer, reach this branch.
                default:
                    return TaskbarItemProgressState.None;
            }
        }
    }
}
