using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace pRoMiSeLanguage
{
    public class Language_Data
    {
        public string Lang = "";
    }

    public class pRoMiSeLanguage
    {
        // The texts of one page and section of the language file, in item order; item -1 gives all items
        public static List<Language_Data> ListLangInfo(int pageID, int sectionID, int itemID, int langID, string path)
        {
            return XDocument.Load(path).Root.Elements("Text")
                .Where(t => (int)t.Attribute("Page") == pageID && (int)t.Attribute("Section") == sectionID && (itemID == -1 || (int)t.Attribute("Item") == itemID))
                .OrderBy(t => (int)t.Attribute("Item"))
                .Select(t => new Language_Data { Lang = (string)t.Attribute("Lang" + langID) })
                .ToList();
        }
    }
}
