using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TallaTec.Support;
using TallaTec.Zxcvbn;

namespace TallaTec.Models
{
    public class WeakPasswordsModel : Singleton<WeakPasswordsModel>
    {
        public class PasswordStrength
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

        private WeakPasswordsModel()
        {
            D.Func();
        }

        public void Init()
        {
            D.Func();

            Singleton<Model>.Instance.DataUpdated += OnModelDataUpdated;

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

        public PasswordStrength GetPasswordStrength(string password)
        {
            D.Func();

            var result = new PasswordStrength();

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

            var allLabel = MLabelFactory.CreateLabel(-1);
            var cards = new XCardList(allLabel, "", null);

            D.Print(cards.Count + " cards");

            Task.Run(() =>
            {
                var scoredCards = new List<XCard>();

                foreach (var card in cards)
                {
                    if (card.HasUnscoredPasswords)
                    {
                        var builder = new XCard.Builder(card);
                        builder.ScorePasswords();
                        scoredCards.Add(builder.Build(card.TimeStamp == 0 ? 0 : card.TimeStamp + 1));
                    }
                }

                D.Print(scoredCards.Count + " unscored cards");

                Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new System.Action(() => SaveScoredCards(scoredCards)));
            });
        }

        private void SaveScoredCards(List<XCard> cards)
        {
            D.Func();

            if (cards.Count != 0)
            {
                Singleton<Model>.Instance.ExecuteTransaction(() =>
                {
                    foreach (var card in cards)
                    {
                        var updatedCard = Singleton<Model>.Instance.GetCard(card.Id);
                        if (updatedCard != null)
                        {
                            if (updatedCard.TimeStamp == 0 || updatedCard.TimeStamp < card.TimeStamp)
                            {
                                Singleton<Model>.Instance.SaveCard(card);
                            }
                        }
                    }

                    return true;
                });

                D.Print(cards.Count + " cards scored");
            }

            _isScoring = false;
        }
    }
}
