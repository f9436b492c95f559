/*
 * Lists the platform's encodings for display, leaving out UTF-32. Each EncodingUserInfo wraps one
 * EncodingInfo and passes through its name, display name, code page and Encoding.
 * EncodingNameComparer orders them by display name under the current culture for
 * EncodingManager.GetSystemEncodings.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Codice.Client.Common
{
    public class EncodingUserInfo
    {
        static public List<EncodingUserInfo> GetEncodings()
        {
            List<EncodingUserInfo> encodings = new List<EncodingUserInfo>();

            foreach (EncodingInfo info in Encoding.GetEncodings())
            {
                // UTF-32 is left out, as EncodingManager.GetEncodingFromType refuses it.
                if (info.DisplayName.Equals(Encoding.UTF32.EncodingName))
                    continue;

                encodings.Add(new EncodingUserInfo(info));
            }

            return encodings;
        } 

        public EncodingUserInfo(EncodingInfo info)
        {
            mInfo = info;
        }

        public Encoding GetEncoding()
        {
            return mInfo.GetEncoding();
        }

        public string Name
        {
            get
            {
                return mInfo.Name;
            }
        }

        public string DisplayName
        {
            get
            {
                return mInfo.DisplayName;
            }
        }

        public int CodePage
        {
            get
            {
                return mInfo.CodePage;
            }
        }

        /// <summary>
        /// Joins the display name and the code page with " - ", so code page 65001 makes the text
        /// end in "- 65001".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} - {1}", mInfo.DisplayName, mInfo.CodePage);
        }

        EncodingInfo mInfo;
    }

    class EncodingNameComparer : IComparer<EncodingUserInfo>
    {
        public int Compare(EncodingUserInfo x, EncodingUserInfo y)
        {
            // Compares display names only, so two encodings with the same display name sort as
            // equal.
            return StringComparer.CurrentCulture.Compare(x.DisplayName, y.DisplayName);
        }
    }

}
