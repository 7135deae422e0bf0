using Miletec.Core.Settings;

namespace Localization
{
    /// <summary>
    /// The table's data, and the named strings read outside the numbered ones.
    /// </summary>
    /// <remarks>
    /// The encoded blob is lost: only the strings the built code reads are cached here, each of the
    /// byte length its offset entry gives. Any other index fails loudly instead of reading garbage.
    /// </remarks>
    internal partial class StringTable
    {
        static StringTable()
        {
            EncodedData = [];
            CachedStrings = new string[375];
            CachedStrings[3] = "paths";
            CachedStrings[30] = "logger";
            CachedStrings[101] = "settings";
            CachedStrings[102] = "realRoot";
            CachedStrings[134] = "O";
            CachedStrings[135] = "background_unavailable";
            CachedStrings[136] = "The backgrounds could not load.";
            CachedStrings[149] = "The Multiview has no widgets.";
            CachedStrings[152] = "widget.multiview_canvas";
            CachedStrings[153] = "widget.not_found";
            CachedStrings[154] = "That widget is gone. Reopen the screen.";
            CachedStrings[155] = "widget.already_placed";
            CachedStrings[156] = "That widget is already on this screen.";
            CachedStrings[157] = "widget.save_failed";
            CachedStrings[158] = "The widget could not be saved. Retry.";
            CachedStrings[219] = "language";
            CachedStrings[220] = "Miletec.Infrastructure.Web.Page.";
            CachedStrings[221] = "The phone page is missing ";
            CachedStrings[222] = ": the build did not embed it";
            CachedStrings[223] = "/";
            CachedStrings[224] = "index.html";
            CachedStrings[225] = "text/html; charset=utf-8";
            CachedStrings[226] = "/app.css";
            CachedStrings[227] = "app.css";
            CachedStrings[228] = "text/css; charset=utf-8";
            CachedStrings[229] = "/app.js";
            CachedStrings[230] = "app.js";
            CachedStrings[231] = "text/javascript; charset=utf-8";
        }

        /// <summary>Per-connection setup: the schema's triggers may call only innocuous functions.</summary>
        internal static string gc() => "PRAGMA trusted_schema = OFF;\nPRAGMA synchronous = NORMAL;";

        /// <summary>A new file's one-off setup; neither may run inside a transaction or after the first table.</summary>
        internal static string gD() => "PRAGMA auto_vacuum = INCREMENTAL;\nPRAGMA journal_mode = WAL;";

        internal static string gf() => "@name";

        internal static string gg() => "@fileName";

        internal static string gh() => "@timestamp";

        internal static string gj() => "@maxCategories";

        internal static string gk() => "@id";

        internal static string gn() => "@limit";

        internal static string gF() => "@categoryId";

        internal static string gG() => "@kind";

        internal static string gH() => "@sizeBytes";

        internal static string gI() => "@maxItems";

        internal static string GZ() => "table";

        /// <summary>The settings key of the Tanglish table.</summary>
        internal static string Gy() => "tanglish.table";

        /// <summary>The settings key of the UI language.</summary>
        internal static string Gz() => "ui.language";

        /// <summary>The settings key of the logo's file name.</summary>
        internal static string CachedText843() => BrandAssets.Key(BrandAsset.Logo);

        /// <summary>The settings key of the thumbnail's file name.</summary>
        internal static string CachedText844() => BrandAssets.Key(BrandAsset.Thumbnail);

        internal static string EntropyText() => "Miletec.Accounts.Session";

        internal static string SessionFileName() => "session.dpapi";

        internal static string SessionParameterName() => "session";

        internal static string TempFileSuffix() => ".tmp";

        /// <summary>The <see cref="Guid"/> format of a stored file's name: 32 digits.</summary>
        public static string GetString566() => "N";
    }
}
