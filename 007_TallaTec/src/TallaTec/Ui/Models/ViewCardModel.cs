/*
 * Holds the card being viewed, copied from CardListModel's current card, and raises DataUpdated on
 * each refresh. A refresh follows a current-card change, a model data update or a label list
 * update, and each one re-reads CurrentCard.
 */
using System;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Ui.Models
{
    public class ViewCardModel
    {
        public static ViewCardModel Instance => LAZY.Value;

        public event Action DataUpdated;

        public XCard Card { get; private set; }

        private static readonly DataSource DS = DataSourceFactory.GetCurrentSource();

        private static readonly Lazy<ViewCardModel> LAZY = new Lazy<ViewCardModel>(() => new ViewCardModel());

        private ViewCardModel()
        {
            D.Func();

            // This first use of CardListModel.Instance builds that model if needed, so its
            // subscription to the model's data event is made before this one. Card is null when
            // there is no current card.
            Card = CardListModel.Instance.CurrentCard;

            DS.ModelProxy.DataUpdated += OnModelDataUpdated;
            CardListModel.Instance.CurrentCardUpdated += OnCurrentCardUpdated;
            LabelListModel.Instance.DataUpdated += OnLabelListDataUpdated;
        }

        public void Init()
        {
            D.Func();
        }

        public void SetCardStar(bool hasStar)
        {
            D.Func(hasStar);

            DS.Model.ExecuteTransaction(model => { return model.SetCardStar(Card.Id, hasStar); });
        }

        private void UpdateCard()
        {
            D.Func();

            Card = CardListModel.Instance.CurrentCard;
            NotifyDataUpdate();
        }

        private void OnCurrentCardUpdated()
        {
            D.Func();

            UpdateCard();
        }

        private void OnModelDataUpdated(bool isSimulated)
        {
            D.Func();

            UpdateCard();
        }

        private void OnLabelListDataUpdated()
        {
            D.Func();

            UpdateCard();
        }

        private void NotifyDataUpdate()
        {
            D.Func();

            // Invoked directly rather than through NotifyUtils; when there are no subscribers,
            // nothing happens.
            DataUpdated?.Invoke();
        }
    }
}
