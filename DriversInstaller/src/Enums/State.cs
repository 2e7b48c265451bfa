namespace DriversInstaller.Enums
{
    /// <summary>
    /// Статус.
    /// </summary>
    public enum State
    {
        /// <summary>
        /// Обычное состояние.
        /// </summary>
        Normal,

        /// <summary>
        /// Загружается архив с драйверами.
        /// </summary>
        Downloading,

        /// <summary>
        /// Операция прервана.
        /// </summary>
        Canceled,

        /// <summary>
        /// Выполняется распаковка архива.
        /// </summary>
        ExtractStarted,

        /// <summary>
        /// Распаковка архива выполнена.
        /// </summary>
        ExtractFinished,

        /// <summary>
        /// Установка драйверов выполнена.
        /// </summary>
        InstallationFinished,

        /// <summary>
        /// Произошла ошибка при загрузке архива с драйверами.
        /// </summary>
        ErrorDownload,

        /// <summary>
        /// Установка драйверов завершилась неудачей.
        /// </summary>
        ErrorInstallation,

        /// <summary>
        /// Произошла неопознанная ошибка.
        /// </summary>
        ErrorUnknown,

        /// <summary>
        /// Выполняется установка комплекта.
        /// </summary>
        MsiInstallStarted,

        /// <summary>
        /// Установка комплекта выполнена.
        /// </summary>
        MsiInstallFinished
    }
}
