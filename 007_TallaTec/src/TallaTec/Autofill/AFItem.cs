/*
 * Base autofill entry that identifies one card by its id and its database name, with methods to
 * encrypt and decrypt its text fields through AutofillCipher using a given Aes instance.
 */
using System.Security.Cryptography;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Autofill
{
    public class AFItem
    {
        public string title;
        public string title2;
        public int cardId;
        public bool hasStar;
        public string databaseName;

        protected AFItem()
        {
            cardId = 0;
            databaseName = "";
        }

        protected AFItem(XCard card, string databaseName)
        {
            this.databaseName = databaseName;
            title2 = card.Title;
            cardId = card.Id;
            hasStar = card.HasStar;
        }

        /// <summary>
        /// Only databaseName and title2 are encrypted; the other fields stay as they are. Decrypt
        /// needs the same Aes key to recover them.
        /// </summary>
        public virtual void Encrypt(Aes aes)
        {
            databaseName = AutofillCipher.EncryptString(databaseName, aes);
            title2 = AutofillCipher.EncryptString(title2, aes);
        }

        public virtual void Decrypt(Aes aes)
        {
            // A null or empty name becomes an empty string instead of being decrypted.
            if (string.IsNullOrEmpty(databaseName))
            {
                databaseName = "";
            }
            else
            {
                databaseName = AutofillCipher.DecryptString(databaseName, aes);
            }

            title2 = AutofillCipher.DecryptString(title2, aes);
        }

        /// <summary>
        /// Two items are equal when their card id and database name match, whatever their titles.
        /// GetHashCode uses the same two fields, which keeps the pair consistent for hash-based
        /// collections.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is AFItem item)
            {
                return item.cardId == cardId && item.databaseName == databaseName;
            }

            return false;
        }

        public override int GetHashCode()
        {
            var hash = cardId.GetHashCode();
            if (databaseName != null)
            {
                hash = hash * 31 + databaseName.GetHashCode();
            }

            return hash;
        }
    }
}
