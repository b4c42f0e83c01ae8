/*
 * Static holder for localized strings and shared images. loadLanguages sets up a ResourceManager
 * over the "PocketCoder.Gui.GUI" resources with a CultureInfo. getStr then looks keys up in that
 * culture and falls back to the key itself when there is no manager, no entry or no resource set.
 * loadPictures caches the logo and a 64x64 ImageList of twelve icons. HumanLanguage maps the two
 * names shown in the splash picker to culture codes.
 */
#region Using Directives

using System;
using System.Text;
using System.Resources;
using System.Globalization;
using System.Reflection;

using PocketCoder;
using PocketCoder.LogFile;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace PocketCoder
{
    /// <summary>
    /// kapselt Zugriff auf resource objekte um die Internationalisierung zu unterstützen
    /// </summary>
    static class Resources
    {
        private static ResourceManager resmgr = null;

        private static CultureInfo ci = null;

        private static String language;

        private static Bitmap splashPicture = null;

        private static ImageList images = null;

        public static void loadPictures()
        {
            // Images go in a fixed order, so their positions are main, rec and new in g, r, y at
            // 0–8, then main_n, rec_n and new_n at 9–11.
            ImageList list = new ImageList();
            // Every image added is scaled to 64x64 by the ImageList.
            list.ImageSize = new Size(64, 64);
            list.Images.Add(Properties.Resources.main_g);
            list.Images.Add(Properties.Resources.main_r);
            list.Images.Add(Properties.Resources.main_y);
            list.Images.Add(Properties.Resources.rec_g);
            list.Images.Add(Properties.Resources.rec_r);
            list.Images.Add(Properties.Resources.rec_y);
            list.Images.Add(Properties.Resources.new_g);
            list.Images.Add(Properties.Resources.new_r);
            list.Images.Add(Properties.Resources.new_y);
            list.Images.Add(Properties.Resources.main_n);
            list.Images.Add(Properties.Resources.rec_n);
            list.Images.Add(Properties.Resources.new_n);

            splashPicture = Properties.Resources.logo;
            images = list;
        }

        public static void loadLanguages(String language)
        {
            resmgr = new ResourceManager("PocketCoder.Gui.GUI", Assembly.GetExecutingAssembly());
            ci = new CultureInfo(language);
        }

        /// <summary>
        /// returns the actual string for the given string-key using the current resources (determined by Language-Property)
        /// </summary>
        public static String getStr(String str)
        {
            try
            {
                // Before loadLanguages, or when GetString returns null for an unknown key, the key
                // is returned as is, e.g. getStr("Fehler: ") gives "Fehler: ".
                return resmgr != null ? (resmgr.GetString(str, ci) ?? str) : str;
            }
            catch (System.Resources.MissingManifestResourceException)
            {
                // Thrown when no resource set exists for the culture or its fallback; it is logged
                // only at debug level and the key is used as the text.
                LFW_Manager.Instance.log(LFW_Manager.LogLevel.DEBUG_MESSAGE, "Key " + str + " not found in language list!");
                return str;
            }
        }

        public static String Language
        {
            set { language = value; }
            get { return language; }
        }
        
        public static Bitmap getSplashImage()
        {
            return splashPicture;
        }

        public static ImageList getImages()
        {
            return images;
        }

        public static String HumanLanguage
        {
            set
            {
                // Example: "English" sets Language to "en-US"; any other name throws
                // PCLanguageException before either field changes.
                if (value == "Deutsch")
                {
                    Language = "de-DE";
                }
                else if(value == "English")
                {
                    Language = "en-US";
                }
                else
                {
                    throw new PCLanguageException("Unknown human language");
                }

                // Reached only after a successful mapping, so humanLanguage and Language stay in
                // step.
                humanLanguage = value;
            }
            get
            {
                return humanLanguage;
            }
        }

        private static String humanLanguage;

        /// <summary>
        /// PCLanguageException for split from language identifiers and other purposes
        /// </summary>
        public class PCLanguageException : Exception
        {
            public PCLanguageException(String message) : base(message) { }
        }
    }
}
