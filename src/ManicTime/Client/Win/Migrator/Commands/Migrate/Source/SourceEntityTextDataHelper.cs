/*
 * Turns an activity's text data into name/value pairs taken from the root element's children. The
 * text data is an XML document, optionally preceded by a minus sign. Element names are XML-decoded
 * and values stay strings, except related activity ids, which are swapped for their mapped ids.
 * Pairs are yielded lazily, so the XML is parsed only when a caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
  public static class SourceEntityTextDataHelper
  {
    public static IEnumerable<KeyValuePair<string, object>> GetMappedValuesFromTextData(string textData, Dictionary<int, int> relatedActivityIdMap)
    {
      if (!String.IsNullOrEmpty(textData))
      {
        if (textData[0] == '-')
        {
          textData = textData.Substring(1);
        }

        // A lone minus sign leaves an empty string here, which yields nothing instead of failing
        // to parse.
        XElement element = !String.IsNullOrEmpty(textData)
          ? XDocument.Parse(textData).Root
          : null;

        if (element != null)
        {
          var elementValues = element.Elements();
          foreach (XElement childElement in elementValues)
          {
            if (childElement.IsEmpty || childElement.Name.LocalName == "Value")
            {
              continue;
            }

            if (childElement.Name.LocalName == "RelatedActivityId")
            {
              int relatedActivityId;
              // An id that cannot be parsed or has no mapping is dropped rather than kept as it
              // is: with the map {12: 40}, 12 yields 40 and 13 yields nothing.
              if (int.TryParse(childElement.Value, out relatedActivityId))
              {
                if (relatedActivityIdMap.ContainsKey(relatedActivityId))
                {
                  relatedActivityId = relatedActivityIdMap[relatedActivityId];
                }
                else
                {
                  continue;
                }

                yield return new KeyValuePair<string, object>(XmlConvert.DecodeName(childElement.Name.LocalName), relatedActivityId);
              }
            }
            else
            {
              yield return new KeyValuePair<string, object>(XmlConvert.DecodeName(childElement.Name.LocalName), childElement.Value);
            }
          }
        }
      }
    }
  }
}
