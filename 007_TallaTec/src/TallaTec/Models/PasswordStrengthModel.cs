using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Support;
using TallaTec.Zxcvbn;

namespace TallaTec.Models
{
    public class PasswordStrengthModel : Singleton<PasswordStrengthModel>
    {
        public class Strength
        {
            public int Score { get; set; }
            public float Seconds { get; set; }
        }

        private DBZxcvbn _zxcvbn;
        private bool _isScoring;

        private DBZxcvbn Zxcvbn
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (_zxcvbn == null)
                {
                    _zxcvbn = new DBZxcvbn();
                }
                return _zxcvbn;
            }
        }

        private PasswordStrengthModel()
        {
            D.Func();
        }

        public void Init()
        {
            D.Func();

            DatabaseManager.AllModelsProxy.DataUpdated += OnModelDataUpdated;

            Task.Factory.StartNew(() => Zxcvbn.GetHashCode(), TaskCreationOptions.LongRunning);
        }

        private void OnModelDataUpdated(bool isSimulated)
        {
            D.Func();

            if (isSimulated)
            {
                return;
            }

            ScoreCards();
        }

        public Strength GetPasswordStrength(string password)
        {
            D.Func();

            var result = new Strength();

            if (password.Length != 0)
            {
                var dbResult = Zxcvbn.PasswordStrength(password);
                result.Score = dbResult.score;
                result.Seconds = dbResult.crackTime;
            }

            return result;
        }

        private void ScoreCards()
        {
            D.Func();

            if (_isScoring)
            {
                return;
            }
            _isScoring = true;

            // The cards are taken here, as the edits leave them; the scoring thread reads this copy.
            var models = new Dictionary<Model, List<XCard>>();
            foreach (var databaseModel in DatabaseManager.Instance.DatabaseModels)
            {
                if (databaseModel.IsLoaded)
                {
                    models[databaseModel.Model] = new List<XCard>(databaseModel.Model.Cards);
                }
            }

            Task.Run(() =>
            {
                var scoredCards = new Dictionary<Model, List<XCard>>();

                foreach (var model in models.Keys)
                {
                    var cards = new List<XCard>();
                    foreach (var card in models[model])
                    {
                        if (card.NeedsScoring)
                        {
                            var builder = new XCard.Builder(card);
                            builder.Score();
                            cards.Add(builder.Build(card.TimeStamp == 0 ? 0 : card.TimeStamp + 1));
                        }
                    }
                    scoredCards[model] = cards;
                }

                AsyncUtils.Call(() => SaveScoredCards(scoredCards));
            });
        }

        private void SaveScoredCards(Dictionary<Model, List<XCard>> scoredCards)
        {
            D.Func();

            foreach (var pair in scoredCards)
            {
                var cards = pair.Value;
                if (cards.Count != 0)
                {
                    pair.Key.ExecuteTransaction(model =>
                    {
                        foreach (var card in cards)
                        {
                            var updatedCard = model.GetCard(card.Id);
                            if (updatedCard != null)
                            {
                                if (updatedCard.TimeStamp == 0 || updatedCard.TimeStamp < card.TimeStamp)
                                {
                                    model.SaveCard(card);
                                }
                            }
                        }

                        return true;
                    });

                    D.Print(cards.Count + " cards scored");
                }
            }

            _isScoring = false;
        }
    }
}
