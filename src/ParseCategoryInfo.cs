/*
 * Reads an XML file and flattens its SMID-to-category mapping into one SoftwareCategory per
 * category item. Each item is stamped with the SMID of its enclosing mapping entry. An empty
 * argument, a file that fails to load, or a missing mapping node all return an empty array, never
 * null.
 */
using System.Collections.Generic;
using VAIOCare.Utilities.KeyUtilities;
using VAIOCare.Utilities.VCUtilities;

namespace ManageMySoftwareBL
{
    /// <summary>
    /// Parse the corresponding information from the xml file
    /// </summary>
    public class ParseCategoryInfo
    {
        private const string SMIDTOCATEGORYMAPPING = "SMIDToCategoryMapping";
        private const string SMID = "SMID";
        private const string CATEGORYLIST = "CategoryList";

        /// <summary>
        /// Parse the corresponding information from the xml file
        /// </summary>
        /// <param name="xmldata"></param>
        /// <returns></returns>
        public SoftwareCategory[] ParseCategory(string xmldata)
        {
            List<SoftwareCategory> softwareCategorylist = new List<SoftwareCategory>();

            // The argument is handed to LoadXmlFile, so it is treated as a file path rather than
            // XML text.
            if (string.IsNullOrEmpty(xmldata))
                return softwareCategorylist.ToArray();

            XMLWrapper xml = new XMLWrapper();
            if (!xml.LoadXmlFile(xmldata))
                return softwareCategorylist.ToArray();
                   

            XMLWrapper xmlmapping = xml.FindChild(SMIDTOCATEGORYMAPPING);
            if (xmlmapping == null)
                return softwareCategorylist.ToArray();

            // The wrapper variable is never reassigned, so each pass reads whatever node
            // NextSibling2 leaves it on, and the loop ends once that call returns false.
            XMLWrapper smidToCategory = xmlmapping.FirstChild();
            do
            {
                if (smidToCategory == null)
                    break;
                string smid = smidToCategory.GetChildContent(SMID);
                XMLWrapper categorylist = smidToCategory.FindChild(CATEGORYLIST);
                // In a do-while, continue still evaluates NextSibling2, so an entry without a
                // CategoryList is skipped and the next sibling is read.
                if (categorylist == null)
                    continue;

                XMLWrapper categoryItemUnit = categorylist.FirstChild();
                do
                {
                    if (categoryItemUnit == null)
                        break;
                    bool found = false;
                    // Missing CategoryId or MainCategoryId children still produce an entry,
                    // holding whatever GetChildContent returns.
                    var categoryID = categoryItemUnit.GetChildContent("CategoryId", ref found);
                    var mainCategoryID = categoryItemUnit.GetChildContent("MainCategoryId", ref found);
                    SoftwareCategory sc = new SoftwareCategory
                    {
                        SMID = smid,
                        CategoryID = categoryID,
                        MainCategoryID = mainCategoryID
                    };
                    softwareCategorylist.Add(sc);
                }
                while (categoryItemUnit.NextSibling2());
            }
            while (smidToCategory.NextSibling2());

            return softwareCategorylist.ToArray();
        }
    }
}
