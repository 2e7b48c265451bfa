/*
 * Gathers Error values in one list. Add locks on that list so adds from several threads don't
 * interleave, while Errors returns the list itself, with no lock and no copy.
 */
namespace DriversInstaller
{
    #region Usings

    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// Collects the failures of one driver setup.
    /// </summary>
    public sealed class ErrorCollector
    {
        private readonly List<Error> errors = new List<Error>();

        public List<Error> Errors
        {
            get
            {
                return this.errors;
            }
        }

        public void Add(Error error)
        {
            lock (this.errors)
            {
                this.errors.Add(error);
            }
        }
    }
}
