namespace DriversInstaller
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Интерфейс «Менеджер драйверов».
    /// </summary>
    public interface IDriverManager
    {
        /// <summary>
        /// Событие «Произошла ошибка».
        /// </summary>
        event Action<List<Error>, Exception, bool, bool> ExceptionOccurs;
    }
}
