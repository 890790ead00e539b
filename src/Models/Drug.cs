/*
 * Models one drug both as a row of the drugs table and as the JSON the server sends, tied to its
 * system, category and subcategory by id. Each setter stores the value and raises a change
 * notification only when the value differs. The bookmark flag is kept only locally: it is left out
 * of JSON, and setting it saves the row at once and then notifies the UI, including the computed
 * icon and caption. Static helpers turn strings into base64 zlib data and back, with an Adler-32
 * checksum computed by hand.
 */
using Quatefen.Helpers;
using Newtonsoft.Json;
using SQLite;
using System;
using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using System.Text;
using Xamarin.Forms;

namespace Quatefen.Models
{
    [Table("drugs")]
    public class Drug : BaseModel
    {
        public const String API_BRANCH = "drugs";

        int subcat_id, cat_id, sys_id;
        String comm_title, mech, ind, preg, misc, contra, dosage_form, side_effects;
        bool is_bookmarked;
        /// <summary>
        /// The three parent ids are NOT NULL columns, and DatabaseHelper.GetDrugs and SearchDrugs
        /// filter on them.
        /// </summary>
        [Column("sys_id")]
        [NotNull]
        [JsonProperty("sys_id")]
        public int SystemId
        {
            get => sys_id;
            set
            {
                if (sys_id == value) return;
                sys_id = value;
                RaisePropertyChanged(nameof(SystemId));
            }
        }

        [Column("cat_id")]
        [NotNull]
        [JsonProperty("cat_id")]
        public int CatId
        {
            get => cat_id;
            set
            {
                if (cat_id == value) return;
                cat_id = value;
                RaisePropertyChanged(nameof(CatId));
            }
        }

        [Column("subcat_id")]
        [NotNull]
        [JsonProperty("subcat_id")]
        public int SubcatId
        {
            get => subcat_id;
            set
            {
                if (subcat_id == value) return;
                subcat_id = value;
                RaisePropertyChanged(nameof(SubcatId));
            }
        }

        /// <summary>
        /// Every text column is marked NotNull, so SQLite rejects a save while any of these fields
        /// is null. SaveDrug then logs the error and returns 0.
        /// </summary>
        [Column("comm_title")]
        [NotNull]
        [JsonProperty("comm_title")]
        public String CommercialTitle
        {
            get => comm_title;
            set
            {
                if (comm_title == value) return;
                comm_title = value;
                RaisePropertyChanged(nameof(CommercialTitle));
            }
        }

        [Column("side_effects")]
        [NotNull]
        [JsonProperty("side_effects")]
        public String SideEffects
        {
            get => side_effects;
            set
            {
                if (side_effects == value) return;
                side_effects = value;
                RaisePropertyChanged(nameof(SideEffects));
            }
        }

        [Column("mech")]
        [NotNull]
        [JsonProperty("mech")]
        public String Mechansim
        {
            get => mech;
            set
            {
                if (mech == value) return;
                mech = value;
                RaisePropertyChanged(nameof(Mechansim));
            }
        }

        [Column("misc")]
        [NotNull]
        [JsonProperty("misc")]
        public String Miscellaneous
        {
            get => misc;
            set
            {
                if (misc == value) return;
                misc = value;
                RaisePropertyChanged(nameof(Miscellaneous));
            }
        }

        [Column("pregnancy")]
        [NotNull]
        [JsonProperty("pregnancy")]
        public String Pregnancy
        {
            get => preg;
            set
            {
                if (preg == value) return;
                preg = value;
                RaisePropertyChanged(nameof(Pregnancy));
            }
        }

        [Column("dosage_form")]
        [NotNull]
        [JsonProperty("dosage_form")]
        public String DosageForm
        {
            get => dosage_form;
            set
            {
                if (dosage_form == value) return;
                dosage_form = value;
                RaisePropertyChanged(nameof(DosageForm));
            }
        }

        [Column("indication")]
        [NotNull]
        [JsonProperty("indication")]
        public String Indication
        {
            get => ind;
            set
            {
                if (ind == value) return;
                ind = value;
                RaisePropertyChanged(nameof(Indication));
            }
        }

        [Column("contra")]
        [NotNull]
        [JsonProperty("contra")]
        public String Contraindication
        {
            get => contra;
            set
            {
                if (contra == value) return;
                contra = value;
                RaisePropertyChanged(nameof(Contraindication));
            }
        }

        /// <summary>
        /// Not in JSON, so drugs fresh from the server arrive unbookmarked. DataHelper.GetDrugs
        /// copies the flag from the cached row before saving.
        /// </summary>
        [Column("is_bookmarked")]
        [JsonIgnore]
        public Boolean IsBookmarked
        {
            get => is_bookmarked;
            set
            {
                if (is_bookmarked == value) return;
                is_bookmarked = value;                
                // The save is started without being awaited, so the setter returns before the row
                // is written and callers have nothing to await.
                try
                {
                    // Setting the flag writes the whole row straight away; the change
                    // notifications fire on the main thread only after that save has finished, so
                    // the UI updates once the row is written.
                    DatabaseHelper.SaveDrug(this).ContinueWith((e) => Device.BeginInvokeOnMainThread(() => {
                        // The continuation runs however the save ends, so these notifications are
                        // raised even when the save returned 0 or faulted.
                        RaisePropertyChanged(nameof(IsBookmarked));
                        RaisePropertyChanged(nameof(BookmarkIcon));
                        RaisePropertyChanged(nameof(BookmarkText));
                    }));
                }
                catch (SQLiteException ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        [Ignore]
        [JsonIgnore]
        public ImageSource BookmarkIcon
        {
            get
            {
                // Rebuilt from IsBookmarked on every read, which is why the bookmark setter raises
                // this name too. Example: a bookmarked drug gives ic_bookmark_white.png on
                // Android, Icons/bookmark_white.png on UWP and bookmarked on any other platform.
                if (Device.RuntimePlatform == Device.Android)
                    return ImageSource.FromFile("ic_bookmark_" + (IsBookmarked ? "white" : "border") + ".png");
                else if (Device.RuntimePlatform == Device.UWP)
                    return ImageSource.FromFile("Icons/bookmark_" + (IsBookmarked ? "white" : "border") + ".png");
                else
                //iPhone
                    return ImageSource.FromFile("bookmark" + (IsBookmarked ? "ed" : "Outline"));
            }
        }

        [Ignore]
        [JsonIgnore]
        public String BookmarkText
        {
            // The caption names the action a tap would take: Un-bookmark while bookmarked,
            // Bookmark otherwise.
            get => IsBookmarked ? "Un-bookmark" : "Bookmark";
        }

        /// <summary>
        /// Built from the backing fields and Id. Example: system 1, category 2, subcategory 3 and
        /// drug 4 give BASE_URL followed by /systems/1/cats/2/subcats/3/drugs/4/.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public String URL => String.Format("{0}/systems/{1}/cats/{2}/subcats/{3}/drugs/{4}/", WebHelper.BASE_URL, sys_id, cat_id, subcat_id, Id);

        /// <summary>
        /// Assigns through the properties, so change notifications fire during construction.
        /// IsBookmarked is not set, so no save happens here.
        /// </summary>
        public Drug(int _id, int _sysId, int _catId, int _subcatId)
        {
            Id = _id;
            SystemId = _sysId;
            CatId = _catId;
            SubcatId = _subcatId;
        }

        public Drug()
        {
        }
        #region Gzip
        /// <summary>
        /// Takes zlib-compressed bytes and decompresses them into a string
        /// </summary>
        public static String UnZipStr(byte[] input)
        {
            try
            {
                // DeflateStream reads raw deflate data, so the two header bytes are skipped, and
                // the trailing checksum is not checked. Any failure, including input shorter than
                // two bytes, returns null.
                using (var memoryStream = new MemoryStream(input, 2, input.Length - 2)) //skip the 2-byte zlib header
                {
                    using (var zlipStream = new DeflateStream(memoryStream, CompressionMode.Decompress))
                    {
                        using (StreamReader sr = new StreamReader(zlipStream, Encoding.UTF8))
                            return sr.ReadToEnd();
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Takes a base 64 string of zlib-compressed data and decompresses it into a string
        /// </summary>
        /// <param name="input">Stringified base 64 string</param>
        public static String UnZipStr(String input)
        {
            // Convert.FromBase64String runs outside any try, so text that is not valid base64
            // throws FormatException instead of returning null.
            return UnZipStr(Convert.FromBase64String(input));
        }

        public static String ZipStr(byte[] input)
        {
            try
            {
                MemoryStream msi = new MemoryStream(input);
                using (MemoryStream mso = new MemoryStream())
                {
                    using (var cmpssStream = new DeflateStream(mso, CompressionMode.Compress))
                    {
                        msi.CopyTo(cmpssStream);
                        // Closing the deflate stream flushes its final block into mso; reading mso
                        // before this would miss the end of the data. MemoryStream.ToArray still
                        // works after the stream is closed.
                        cmpssStream.Close();
                        // Frames the raw deflate output as zlib: the two-byte header goes first
                        // and the Adler-32 of the uncompressed input goes last.
                        List<byte> res = new List<byte> { 0x78, 0x9C, };
                        res.AddRange(mso.ToArray());
                        uint a32 = Adler32(input);
                        // The checksum is written most significant byte first; 8 * 3 is evaluated
                        // before the shift, giving 24. Example: 0x11223344 is written as 0x11,
                        // 0x22, 0x33, 0x44.
                        res.Add((byte)(a32 >> 8 * 3));
                        res.Add((byte)(a32 >> 8 * 2));
                        res.Add((byte)(a32 >> 8 * 1));
                        res.Add((byte)a32);
                        return Convert.ToBase64String(res.ToArray());
                    }
                }
            }
            catch
            {
                // Any failure returns null rather than throwing.
                return null;
            }
        }

        public static string ZipStr(string input)
        {
            return ZipStr(Encoding.UTF8.GetBytes(input));
        }

        /// <summary>
        /// A is the byte sum plus one and B is the sum of the successive A values, both taken
        /// modulo 65521, and B forms the high 16 bits. Example: the single byte 97 gives A = 98, B
        /// = 98 and the result 0x00620062.
        /// </summary>
        static uint Adler32(byte[] data)
        {
            uint A = 1;
            uint B = 0;

            foreach (var b in data)
            {
                A = (A + b) % 65521;
                B = (B + A) % 65521;
            }

            return (B << 16) | A;
        }
        #endregion Gzip
    }
}
