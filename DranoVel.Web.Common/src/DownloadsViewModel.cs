/*
 * View models that sort BouquetModel entries into named lists, one per product family or category,
 * so a view can render each group under its own heading.
 */
using System.Collections.Generic;
namespace DranoVel.Web.Common
{
    /// <summary>
    /// None of these lists is initialized, so each is null until the caller assigns it; views must
    /// check before iterating.
    /// </summary>
    public class ReleaseNotesModel
    {
        public List<BouquetModel> DIASelectorNotes { get; set; }
        public List<BouquetModel> DIADesignerNotes { get; set; }
        public List<BouquetModel> DIAScreenNotes { get; set; }
        public List<BouquetModel> DIADesignerPlusNotes { get; set; }
        public List<BouquetModel> DIASelectorMobileNotes { get; set; }
        public List<BouquetModel> DIASelectorMobileiOS { get; set; }

        public List<BouquetModel> COMMGR { get; set; }
        public List<BouquetModel> EvlaRia { get; set; }
        public List<BouquetModel> CODESYS { get; set; }
        public List<BouquetModel> ISPSoft { get; set; }
        public List<BouquetModel> DOPSoft { get; set; }

    }

    /// <summary>
    /// Five lists, one per series property.
    /// </summary>
    public class FirmwareViewModel
    {
        public List<BouquetModel> ASSeries { get; set; }
        public List<BouquetModel> AHSeries { get; set; }
        public List<BouquetModel> DVPSeries { get; set; }
        public List<BouquetModel> AXSeries { get; set; }
        public List<BouquetModel> OtherSeries { get; set; }
    }

    /// <summary>
    /// LibraryViewModel and PLCDDFViewModel both expose AX3Series and AX8Series lists; the two
    /// classes share no base type, so code filling one does not fill the other.
    /// </summary>
    public class LibraryViewModel
    {
        public List<BouquetModel> AX3Series { get; set; }
        public List<BouquetModel> AX8Series { get; set; }
        public List<BouquetModel> General { get; set; }
    }

    public class PLCDDFViewModel
    {
        public List<BouquetModel> AX3Series { get; set; }
        public List<BouquetModel> AX8Series { get; set; }   
        public List<BouquetModel> OtherSeries { get; set; }
    }

    /// <summary>
    /// Three lists, one per named series.
    /// </summary>
    public class VFDViewModel
    {
        public List<BouquetModel> ME300Series { get; set; }
        public List<BouquetModel> MS300Series { get; set; }
        public List<BouquetModel> MH300Series { get; set; }
    }
    
    /// <summary>
    /// Groups entries by six categories, from DriveandPowerQuality to IndustrialPC.
    /// </summary>
    public class EplanViewModel
    {
        public List<BouquetModel> DriveandPowerQuality { get; set; }
        public List<BouquetModel> Motion { get; set; }
        public List<BouquetModel> Control { get; set; }
        public List<BouquetModel> FieldDevices { get; set; }
        public List<BouquetModel> Robot { get; set; }
        public List<BouquetModel> IndustrialPC { get; set; }
    }
}
