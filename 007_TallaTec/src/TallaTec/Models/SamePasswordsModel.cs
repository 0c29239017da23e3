using System.Collections.Generic;
using System.Linq;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Models
{
    /// <summary>
    /// Finds passwords that more than one card uses, across the loaded databases. Cards in trash,
    /// archive or templates do not count.
    /// </summary>
    public class SamePasswordsModel : Singleton<SamePasswordsModel>
    {
        private Dictionary<string, List<XCard>> _cardsByPassword;

        private SamePasswordsModel()
        {
            DatabaseManager.AllModelsProxy.DataUpdated += isSimulated => _cardsByPassword = null;
        }

        private Dictionary<string, List<XCard>> CardsByPassword
        {
            get
            {
                var cardsByPassword = _cardsByPassword;
                if (cardsByPassword == null)
                {
                    cardsByPassword = new Dictionary<string, List<XCard>>();
                    foreach (var databaseModel in DatabaseManager.Instance.DatabaseModels.Where(m => m.IsLoaded))
                    {
                        foreach (var card in databaseModel.Model.Cards.Where(c => !c.IsDeleted && !c.IsTemplate && !c.IsArchived))
                        {
                            foreach (var password in GetPasswords(card))
                            {
                                if (!cardsByPassword.TryGetValue(password, out var cards))
                                {
                                    cards = new List<XCard>();
                                    cardsByPassword[password] = cards;
                                }
                                cards.Add(card);
                            }
                        }
                    }
                    _cardsByPassword = cardsByPassword;
                }
                return cardsByPassword;
            }
        }

        private static IEnumerable<string> GetPasswords(XCard card)
        {
            return card.Fields.Where(f => f.IsPassword && f.HasValue).Select(f => f.Value).Distinct();
        }

        private IEnumerable<XCard> GetOtherCards(XCard card)
        {
            var cardsByPassword = CardsByPassword;
            return GetPasswords(card).SelectMany(p => cardsByPassword.TryGetValue(p, out var cards) ? cards : new List<XCard>())
                .Where(c => c.Id != card.Id);
        }

        public bool HasSamePassword(XCard card) => GetOtherCards(card).Any();

        /// <summary>The sites of the other cards that use one of this card's passwords.</summary>
        public IEnumerable<string> GetDomains(XCard card) => GetOtherCards(card).SelectMany(c => c.Domains).Distinct();
    }
}
