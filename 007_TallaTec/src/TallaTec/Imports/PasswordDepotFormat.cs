/*
 * Imports a Password Depot XML export into an XDatabase by walking its group tree. Convert
 * deserializes the file, and AddGroup then recurses through the groups. It creates one label per
 * non-root group and passes each item to AddItem, together with the labels of the item's whole
 * group path and one color shared by the item's group. AddItem builds a card from the item's fixed
 * and custom fields. GetFieldName and GetFieldValue turn internal field names and card-type codes
 * into readable text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;

using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
  public class PasswordDepotFormat : ImportFormat
  {
    private const string NAME = "Password Depot";
    private const string DEFAULT_EXT = ".xml";

    private const string EXPORT_INSTRUCTION =
      "- Start Password Depot app on your computer\r\n"
      + "- Enter your password and log in\r\n"
      + "- Switch the ribbon (the top menu) to the 'Tools' tab\r\n"
      + "- Press 'Export' button and select 'Export Wizard' \r\n"
      + "- Enter your password again\r\n"
      + "- Select 'Extensible Markup Language (*.xml)' format and a target file location\r\n"
      + "- Ppress 'Next' to save the resulting XML file";

    /// <summary>
    /// Passed to the base GetCardSymbol together with each item's ImageIndex.
    /// </summary>
    private static readonly string[] SYMBOLS = new string[] {
      "key", "key", "key", "", "lock", "lock", "money", "money", "visa", "visa", "",
      "key", "health_insuranse", "health_insuranse", "email", "email", "windows",
      "windows", "mastercard", "mastercard", "web_site", "web_site", "blog", "blog",
      "money", "money", "", "", "", "", "", "", "", "", "", "",
      "", "", "", "", "", "", "", "", "", "", "", "", "",
      "credit_card", "key", "cd", "user", "", "mastercard", "credit_card", "visa",
      "credit_card", "credit_card", "credit_card", "credit_card", "key"
    };

    private const string IDS_PREFIX = "IDS_";

    /// <summary>
    /// Indexed by the numeric value of an IDS_CardType field, so "0" reads as MasterCard and "2" as
    /// Visa.
    /// </summary>
    private readonly string[] CREDIT_CARD_TYPES = new string[] {
      "MasterCard", "Discover", "Visa", "American Express", "JCB", "Diners Club"
    };

    public override string Name
    {
      get
      {
        return NAME;
      }
    }

    public override string DefaultExt
    {
      get
      {
        return DEFAULT_EXT;
      }
    }

    public override string ExportInstruction
    {
      get
      {
        return EXPORT_INSTRUCTION;
      }
    }

    public override void Convert(XDatabase database, Stream stream)
    {
      D.Func();

      XmlSerializer serializer = new XmlSerializer(typeof(PasswordDepotFile));
      PasswordDepotFile file = (PasswordDepotFile)serializer.Deserialize(new NamespaceIgnorantXmlTextReader(stream));

      // A file without a passwords section imports nothing; the root group starts with an empty
      // label list and gets no label of its own.
      if (file.Passwords != null)
      {
        List<int> labelIds = new List<int>();
        AddGroup(database, file.Passwords.RootGroup, true, labelIds);
      }
    }

    /// <summary>
    /// The labelIds list arrives holding the ancestors' labels and is extended with this group's
    /// label before subgroups and items are handled, so items carry their full path below the root.
    /// </summary>
    private void AddGroup(XDatabase database, PasswordDepotGroup pdGroup, bool isRoot, List<int> labelIds)
    {
      D.Func();

      if (pdGroup != null)
      {
        if (!isRoot)
        {
          XLabel label = new XLabel.Builder()
            .SetName(pdGroup.Name)
            .Build()
            ;

          int labelId = AddToDatabase(database, label);
          labelIds.Add(labelId);
        }

        if (pdGroup.Groups != null)
        {
          foreach (PasswordDepotGroup group in pdGroup.Groups)
          {
            // Each subgroup gets a copy because subgroups run before this group's items; sharing
            // the list would add descendants' labels to this group's items.
            AddGroup(database, group, false, new List<int>(labelIds));
          }
        }
        if (pdGroup.Items != null)
        {
          // Drawn once per group that has items, so they share it; groups without items use up no
          // color.
          string color = GetNextColor();

          foreach (PasswordDepotItem item in pdGroup.Items)
          {
            AddItem(database, item, color, labelIds);
          }
        }
      }
    }

    private void AddItem(XDatabase database, PasswordDepotItem pdItem, string color, List<int> labelIds)
    {
      D.Func();

      if (pdItem != null)
      {
        XCard.Builder builder = new XCard.Builder()
          .SetTitle(pdItem.Description)
          .SetNotes(pdItem.Comment)
          .SetSymbol(GetCardSymbol(pdItem.ImageIndex, SYMBOLS))
          .SetHasStar(pdItem.Importance == 0)
          .SetColor(color)
          .ResetUseWebsiteIcon()
          ;

        // Only Type 0 items get user name, password and URL fields; every type gets its custom
        // fields.
        if (pdItem.Type == 0)
        {
          AddField(builder, "User name", pdItem.UserName);
          AddField(builder, "Password", pdItem.Password);
          AddField(builder, "URL", pdItem.Url);
          // The all-zero date is treated as no expiry date.
          if (pdItem.ExpiryDate != "00.00.0000")
          {
            AddField(builder, "Expires on", pdItem.ExpiryDate);
          }
        }

        if (pdItem.CustomFields != null && pdItem.CustomFields.Fields != null)
        {
          foreach (PasswordDepotField field in pdItem.CustomFields.Fields)
          {
            if (field != null)
            {
              AddField(builder, GetFieldName(field), GetFieldValue(field));
            }
          }
        }

        builder.SetLabels(labelIds);

        AddToDatabase(database, builder.Build());
      }
    }

    /// <summary>
    /// Drops the "IDS_" prefix and puts a space before an uppercase letter that follows a
    /// non-uppercase one. For example, "IDS_CardNumber" becomes "Card Number", but "IDS_PINCode"
    /// becomes "PINCode" because the run of capitals stays together. Names without the prefix, and
    /// null, come back unchanged.
    /// </summary>
    private string GetFieldName(PasswordDepotField pdField)
    {
      if (pdField.Name != null && pdField.Name.StartsWith(IDS_PREFIX))
      {
        StringBuilder sb = new StringBuilder();
        bool previousUpper = false;
        string remainder = pdField.Name.Substring(IDS_PREFIX.Length);
        for (int i = 0; i < remainder.Length; i++)
        {
          char ch = remainder[i];
          if (char.IsUpper(ch) && sb.Length != 0 && !previousUpper)
          {
            sb.Append(' ');
          }
          previousUpper = char.IsUpper(ch);
          sb.Append(ch);
        }
        return sb.ToString();
      }
      else
      {
        return pdField.Name;
      }
    }

    /// <summary>
    /// Only an IDS_CardType value that parses to an index inside CREDIT_CARD_TYPES is replaced by
    /// the type name. Values such as "7", "-1" or non-numeric text are returned as they are.
    /// </summary>
    private string GetFieldValue(PasswordDepotField pdField)
    {
      if (pdField.Name == "IDS_CardType" && pdField.Value != null)
      {
        int cardTypeIndex;
        if (int.TryParse(pdField.Value, out cardTypeIndex) && cardTypeIndex >= 0 && cardTypeIndex < CREDIT_CARD_TYPES.Length)
        {
          return CREDIT_CARD_TYPES[cardTypeIndex];
        }
      }

      return pdField.Value;
    }

    private static void AddField(XCard.Builder b, string name, string value)
    {
      b.AddField(name, value, GuessFieldType(name));
    }
  }
}
