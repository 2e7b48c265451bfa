using System;

namespace App.Media
{
   /// <summary>
   /// Holds current versions of iTunes and MobileDeviceSupport installed in system, as well as flag telling if iTunes installed from 
   /// its installer from Apple Inc. or it was installed from Windows Store.
   /// </summary>
   public sealed class ItunesVersionInfo
   {
      private Version _itunesVersion;
      private Version _mobileDeviceSupportVersion;
      private Version _bonjourVersion;
      /// <summary>
      /// Only a flag. Nothing here ties the other versions to either way of installing.
      /// </summary>
      private bool _itunesInstalledFromStore;

      #region Properties

      /// <summary>
      /// iTunes version installed in system.
      /// </summary>
      public Version ItunesVersion
      {
         get { return _itunesVersion; }
         // Setters are private, so values change only in the constructor and the object is
         // read-only afterwards.
         private set { _itunesVersion = value; }
      }

      /// <summary>
      /// MobileDeviceSupport version installed in system as part of iTunes or as standalone installed first by iTunes 12.9.
      /// </summary>
      public Version MobileDeviceSupportVersion
      {
         get { return _mobileDeviceSupportVersion; }
         private set { _mobileDeviceSupportVersion = value; }
      }

      /// <summary>
      /// Bonjour version installed in system as part of iTunes or as standalone installed first by iTunes 12.9.
      /// </summary>
      public Version BonjourVersion
      {
         get { return _bonjourVersion; }
         private set { _bonjourVersion = value; }
      }

      /// <summary>
      /// True if iTunes installed from Windows Apple Store, false otherwise.
      /// </summary>
      public bool ItunesInstalledFromStore
      {
         get { return _itunesInstalledFromStore; }
         private set { _itunesInstalledFromStore = value; }
      }

      #endregion Properties

      #region Constructor

      /// <summary>
      /// Values are stored as given. No version is checked, and null is accepted for each of them.
      /// </summary>
      public ItunesVersionInfo(Version itunesVersion, Version mobileDeviceSupportVersion, Version bonjourVersion, bool itunesInstalledFromStore)
      {
         ItunesVersion = itunesVersion;
         MobileDeviceSupportVersion = mobileDeviceSupportVersion;
         BonjourVersion = bonjourVersion;
         ItunesInstalledFromStore = itunesInstalledFromStore;
      }

      #endregion Constructor
   }
}
