/*
 * Mirrors CardListModel's current card for display. On model, current-card or label-list updates,
 * it re-reads CardListModel.Instance.CurrentCard and raises DataUpdated. The constructor reads
 * CardListModel.Instance before subscribing to Model.DataUpdated, so CardListModel's handler is
 * registered first and its list is rebuilt before this one re-reads.
 */
using System;
using TallaTec.Support;

namespace TallaTec.Models
{
	public class ViewCardModel
	{
		public static ViewCardModel Instance
		{
			get
			{
				return lazy.Value;
			}
		}

		public event Action DataUpdated;

		public XCard Card
		{
			get;
			private set;
		}

		private ViewCardModel()
		{
			D.Func();
			this.Card = CardListModel.Instance.CurrentCard;
			Model.Instance.DataUpdated += this.OnModelDataUpdated;
			CardListModel.Instance.CurrentCardUpdated += this.OnCurrentCardUpdated;
			LabelListModel.Instance.DataUpdated += this.OnLabelListDataUpdated;
		}

		public void SetCardStar(bool hasStar)
		{
			D.Func(hasStar);
			Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
				{
					return Model.Instance.SetCardStar(this.Card.Id, hasStar);
				}));
		}

		private void UpdateCard()
		{
			D.Func();
			this.Card = CardListModel.Instance.CurrentCard;
			this.NotifyDataUpdate();
		}

		private void OnCurrentCardUpdated()
		{
			D.Func();
			this.UpdateCard();
		}

		private void OnModelDataUpdated(bool isSimulated)
		{
			D.Func();
			this.UpdateCard();
		}

		private void OnLabelListDataUpdated()
		{
			D.Func();
			this.UpdateCard();
		}

		private void NotifyDataUpdate()
		{
			D.Func();
			// The handler is copied to a local first, so it cannot become null between the check
			// and the call.
			Action action = this.DataUpdated;
			if (action != null)
			{
				action();
			}
		}

		private static readonly Lazy<ViewCardModel> lazy = new Lazy<ViewCardModel>(() => new ViewCardModel());
	}
}
