/*
 * Holds the app's settings with their default values and stores them as appini.ini under a Cache
 * folder in the user's roaming application data directory. Load reads the file through
 * ConfigManager into a fresh instance, then copies each property onto this object. Save writes
 * this object back to the same path.
 */
using Braratec.Shared.Helpers;
using System.IO;

namespace Braratec.Shared.Models
{
    public class AppIni
    {
        private static string rootDir = Path.Combine(
                               System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                               "Evdevex",
                               "Braratec");

        /// <summary>
        /// Creates the folder when it is missing, so both Load and Save can rely on the directory
        /// existing before the file is touched.
        /// </summary>
        private static string CacheFolder()
        {

            var cacheFolder = Path.Combine(rootDir, "Cache");

            if (!Directory.Exists(cacheFolder))
            {
                Directory.CreateDirectory(cacheFolder);
            }
            return cacheFolder;
        }


        public void Load()
        {
            var manager = new ConfigManager<AppIni>(Path.Combine(CacheFolder(), "appini.ini"));
            var iniInfo = manager.Load();
            // Null means there is no file, or reading it failed and the file was deleted, so the
            // current values stay. Keys missing from the file come back as the fresh instance's
            // initializer values and overwrite what is here.
            if (iniInfo != null)
            {
                PhotoFrameImageName = iniInfo.PhotoFrameImageName;
                AutoPlay = iniInfo.AutoPlay;
                PlayInterval = iniInfo.PlayInterval;
                PlayOrder = iniInfo.PlayOrder;
                PlayAnimation = iniInfo.PlayAnimation;
                ShowDateTime = iniInfo.ShowDateTime;
                ShowWeather = iniInfo.ShowWeather;
                PlayTime = iniInfo.PlayTime;
                HaveVoice = iniInfo.HaveVoice;
                BraratecType = iniInfo.BraratecType;
            }
        }

        public void Save()
        {
            var manager = new ConfigManager<AppIni>(Path.Combine(CacheFolder(), "appini.ini"));
            manager.Save(this);
        }

        /// <summary>
        /// Not nullable, so Save always writes it; it lands in the General section with a default
        /// of 0.
        /// </summary>
        public int BraratecType
        {
            get; set;
        }




        /// <summary>
        /// Only this property and AutoPlay go under the PhotoFrame section; the rest fall to
        /// General. A null value is not saved and reloads as its initializer.
        /// </summary>
        [ConfigSection("PhotoFrame")]
        public int? PhotoFrameImageName { get; set; } = 1;

        [ConfigSection("PhotoFrame")]
        public bool? AutoPlay { get; set; } = true;


        public int? PlayInterval { get; set; } = 2;

        public int? PlayOrder { get; set; } = 0;

        public int? PlayAnimation { get; set; } = 0;

        public bool? ShowDateTime { get; set; } = true;

        public bool? ShowWeather { get; set; } = true;

        public int? PlayTime { get; set; } = 0;

        public bool? HaveVoice { get; set; } = true;







    }
}
