/*
 * A static lookup of link targets by topic and by product. Each entry is a two-element array, with
 * English at index 0 and German at index 1, and Model.GermanCulture chooses between them. HasHelp
 * and HasVideo report whether a product has an entry. OpenHelp, OpenVideo and OpenInfo pick the
 * string for the current language and pass it to Utilities.OpenLink. Help entries are relative
 * file paths combined with the product folder, while video and info entries are web addresses. The
 * Open methods index the tables directly, so the matching Has check has to pass first.
 */
#region Using Directives.

using System.Collections.Generic;

#endregion Using Directives.

namespace belsaLin;

#region URLS

public static class GeneralInfo
{
    /// <summary>
    /// Keys for _urlList; every member has an entry there.
    /// </summary>
    public enum GeneralInfoType
    {
        CalsariaAg,
        Manual,
        ProductFinder,
        Training,
        Support,
        Videos,
        calsariaExplorerManual,
        calsariaLicenseManual,
        calsariaUniversal
    }
    /// <summary>
    /// A single address used for both languages.
    /// </summary>
    public static string PrivacyStatementUrl { get { return "https://www.vendor.example/en/support/privacy-statement"; } }
    
    /// <summary>
    /// Index 0 is English and index 1 is German; several topics use the same address in both slots.
    /// </summary>
    private static Dictionary<GeneralInfoType, string[]> _urlList = new Dictionary<GeneralInfoType, string[]>()
    {
      {
            GeneralInfoType.CalsariaAg,
            new string[2]
            {
              "http://www.vendor.example",
              "http://www.vendor.example"
            }
      },
      {
            GeneralInfoType.Manual,
            new string[2]
            {
              "http://www.vendor.example/en/support/documentation/manuals/",
              "http://www.vendor.example/de/support/dokumentation/handbuecher"
            }
      },
      {
            GeneralInfoType.ProductFinder,
            new string[2]
            {
              "http://www.vendor.example/en/products/product-finder/",
              "http://www.vendor.example/de/products/product-finder/"
            }
      },
      {
            GeneralInfoType.Training,
            new string[2]
            {
              "http://www.vendor.example/en/products/customer-training/",
              "http://www.vendor.example/de/produkte/kunden-training/"
            }
      },
      {
            GeneralInfoType.Support,
            new string[2]
            {
              "http://www.vendor.example/en/support/customer-support/",
              "http://www.vendor.example/de/support/kunden-support/"
            }
      },
      {
            GeneralInfoType.Videos,
            new string[2]
            {
              "http://www.vendor.example/en/ueber-uns/videos-imagefilme/",
              "http://www.vendor.example/de/ueber-uns/videos-imagefilme/"
            }
      },
      {
            GeneralInfoType.calsariaExplorerManual,
            new string[2]
            {
              "https://www.vendor.example/fileadmin/pdf/manuel/calsariaCONNECT/Manual%20wylerEXPLORER.PDF",
              "https://www.vendor.example/fileadmin/pdf/manuel/calsariaCONNECT/Manual%20wylerEXPLORER.PDF"
            }
      },
      {
            GeneralInfoType.calsariaLicenseManual,
            new string[2]
            {
              "https://www.vendor.example/fileadmin/pdf/manuel/calsariaCONNECT/Manual%20wylerLICENSE.PDF",
              "https://www.vendor.example/fileadmin/pdf/manuel/calsariaCONNECT/Manual%20wylerLICENSE.PDF"
            }
       },
        {
            GeneralInfoType.calsariaUniversal,
            new string[2]
            {
                "https://play.google.com/store/search?q=wyleruniversal&c=apps&hl=en",
                "https://play.google.com/store/search?q=wyleruniversal&c=apps&hl=en"
            }
        }
    };
    /// <summary>
    /// Paths relative to the product's folder. A null value marks a product without help, just as a
    /// product missing from the dictionary does.
    /// </summary>
    private static Dictionary<SoftwareProduct, string[]> _helpList = new Dictionary<SoftwareProduct, string[]>()
    {
        { SoftwareProduct.calsariaELEMENTS3, new string[2]
        {
          "Help\\calsariaSPEC_en.chm",
          "Help\\calsariaSPEC_de.chm"
        } },
        { SoftwareProduct.calsariaPROFESSIONAL3, new string[2]
        {
          "Help\\calsariaSPEC_en.chm",
          "Help\\calsariaSPEC_de.chm"
        } },
        {
          SoftwareProduct.calsariaSPEC3,
          new string[2]
          {
            "Help\\calsariaSPEC_en.chm",
            "Help\\calsariaSPEC_de.chm"
          }
        },
        {
          SoftwareProduct.calsariaPLOT, null
        },
        {
          SoftwareProduct.calsariaCHART3,
          new string[2]
          {
            "calsariaDYNAM_Help.chm",
            "calsariaDYNAM_Help.chm"
          }
        },
        {
          SoftwareProduct.calsariaDYNAM3,
          new string[2]
          {
            "calsariaDYNAM_Help.chm",
            "calsariaDYNAM_Help.chm"
          }
        },
        {
          SoftwareProduct.calsariaINSERT3,
          new string[2]
          {
            "help\\calsariaINSERT_en.chm",
            "help\\calsariaINSERT_de.chm"
          }
        }
    };



    /// <summary>
    /// A null value marks a product without a video, so HasVideo returns false for it.
    /// </summary>
    private static Dictionary<SoftwareProduct, string[]> _videoList = new Dictionary<SoftwareProduct, string[]>()
    {
        { SoftwareProduct.calsariaELEMENTS3, new string[2]
        {
          "https://player.vimeo.com/video/188783511?title=0&byline=0",
          "https://player.vimeo.com/video/183608560?title=0&byline=0"
        } },
        { SoftwareProduct.calsariaPROFESSIONAL3, new string[2]
        {
          "https://player.vimeo.com/video/188783511?title=0&byline=0",
          "https://player.vimeo.com/video/183608560?title=0&byline=0"
        } },
        {
          SoftwareProduct.calsariaSPEC3,
          new string[2]
          {
            "https://player.vimeo.com/video/188783511?title=0&byline=0",
            "https://player.vimeo.com/video/183608560?title=0&byline=0"
          }
        },
        {
          SoftwareProduct.calsariaPLOT, null
        },
        {
          SoftwareProduct.calsariaCHART3, null
        },
        {
          SoftwareProduct.calsariaDYNAM3,
          new string[2]
          {
            "http://player.vimeo.com/video/188784760?title=0&byline=0",
            "http://player.vimeo.com/video/188784760?title=0&byline=0"
          }
        },
        {
          SoftwareProduct.calsariaINSERT3, null
        }
    };
    /// <summary>
    /// Checks only for a non-null folder and a non-null entry; it does not check that the file
    /// exists on disk.
    /// </summary>
    public static bool HasHelp(string productPath, SoftwareProduct tp)
    {
        if (productPath == null)
              return false;
        if (!_helpList.ContainsKey(tp))
            return false;
        if (_helpList[tp] == null)
            return false;
        return true;
    }
    /// <summary>
    /// Index of the entry for the language in use: 1 for German, else 0.
    /// </summary>
    private static int languageIndex => Model.GermanCulture ? 1 : 0;

    /// <summary>
    /// Opens the product's help file, which lies in the product's folder; the help button is shown
    /// only where HasHelp is true, as the videos button only where HasVideo is.
    /// </summary>
    public static void OpenHelp(string productPath, SoftwareProduct tp)
    {
        // Path.Combine joins folder F and entry Help\name.chm into F\Help\name.chm; this needs a
        // non-null entry for tp, which HasHelp confirms.
        Utilities.OpenLink(System.IO.Path.Combine(productPath, _helpList[tp][languageIndex]));
    }

    public static void OpenVideo(SoftwareProduct tp)
    {
        // Indexes directly, so it needs HasVideo(tp) to be true.
        Utilities.OpenLink(_videoList[tp][languageIndex]);
    }

    public static void OpenInfo(GeneralInfoType tp)
    {
        // Every GeneralInfoType has an entry, so this lookup succeeds for every enum value.
        Utilities.OpenLink(_urlList[tp][languageIndex]);
    }

    public static bool HasVideo(SoftwareProduct tp)
    {
        // Works like HasHelp but has no folder to check.
        if (!_videoList.ContainsKey(tp))
            return false;
        if (_videoList[tp] == null)
            return false;
        return true;
    }
}
#endregion
