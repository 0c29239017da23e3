/*
 * Holds the one card currently being edited, exposed through CardAdapter. CardAdapter wraps an
 * XCard.Builder and lazily rebuilds a cached XCard snapshot from it. The field, image and file
 * adapters store no data: each finds its own position in the owning adapter's collection and reads
 * the entry at that index from the snapshot, so those collections must stay index-aligned with the
 * builder's lists. Every builder edit is preceded by SetModified, which stamps the first-edit time
 * and drops the snapshot. The Edit methods replace Adapter, and the Save methods persist the
 * current builder through a Model transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using TallaTec.Support;

namespace TallaTec.Models
{
	public class EditCardModel
	{
        /// <summary>
        /// Resolves its name by index: a FileAdapter no longer in Files, or past the end of
        /// Card.Files, reports a null Name.
        /// </summary>
        public class FileAdapter
        {
            private CardAdapter _cardAdapter;

            public String Name
            {
                get
                {
                    XFile file = GetFile();
                    return file == null ? null : file.Name;
                }
            }

            public FileAdapter(CardAdapter cardAdapter)
            {
                _cardAdapter = cardAdapter;
            }

            private XFile GetFile()
            {
                // FileAdapter does not override Equals, so IndexOf matches this exact instance.
                int index = _cardAdapter.Files.IndexOf(this);
                if ((index < 0) || (index >= _cardAdapter.Card.Files.Count))
                {
                    return null;
                }

                return _cardAdapter.Card.Files[index];
            }
        }

        /// <summary>
        /// Uses the same index lookup as FileAdapter, against Images and Card.Images.
        /// </summary>
        public class ImageAdapter
        {
            private CardAdapter _cardAdapter;

            public Byte[] Data
            {
                get
                {
                    return GetImage().Data;
                }   
            }

            public ImageAdapter(CardAdapter cardAdapter)
            {
                _cardAdapter = cardAdapter;
            }

            private XImage GetImage()
            {
                int index = _cardAdapter.Images.IndexOf(this);
                if ((index < 0) || (index >= _cardAdapter.Card.Images.Count))
                {
                    return null;
                }

                return _cardAdapter.Card.Images[index];
            }
        }

        /// <summary>
        /// Exposes one card field for data binding. Reads go through the snapshot at this adapter's
        /// index, and writes go to the builder at the same index.
        /// </summary>
        public class FieldAdapter : INotifyPropertyChanged
        {
            private CardAdapter _cardAdapter;

            /// <summary>
            /// These strings are the property names passed to PropertyChanged, so they must match
            /// the property names for bound views to refresh.
            /// </summary>
            public const String NAME_PROPERTY = "Name";
            public const String VALUE_PROPERTY = "Value";
            public const String TYPE_PROPERTY = "Type";
            public const String AUTOFILL_PROPERTY = "Autofill";
            public const String IS_HIDDEN_PROPERTY = "IsHidden";
            public const String IS_PASSWORD_PROPERTY = "IsPassword";
            public const String IS_LOGIN_PROPERTY = "IsLogin";
            public const String CAN_INSERT_LOGIN_PROPERTY = "CanInsertLogin";
            public const String CAN_SELECT_DATE_PROPERTY = "CanSelectDate";

            public event PropertyChangedEventHandler PropertyChanged;

            public String Name
            {
                get
                {
                    XField field = GetField();
                    return field == null ? null : field.Name;
                }
                set
                {
                    // The comparison goes through the getter, so assigning the current value
                    // neither stamps a modification nor notifies.
                    if (Name != value)
                    {
                        _cardAdapter.SetModified();
                        _cardAdapter.Builder.SetFieldName(GetIndex(), value);
                        NotifyPropertyChanged(NAME_PROPERTY);
                    }
                }
            }

            public String Value
            {
                get
                {
                    XField field = GetField();
                    return field == null ? null : field.Value;
                }
                set
                {
                    if (Value != value)
                    {
                        _cardAdapter.SetModified();
                        // SetModified has just run, so ModificationTime is already the non-zero
                        // first-edit time passed along with the value.
                        _cardAdapter.Builder.SetFieldValue(GetIndex(), value, _cardAdapter.ModificationTime);
                        NotifyPropertyChanged(VALUE_PROPERTY);
                    }
                }
            }

            public String Type
            {
                get
                {
                    XField field = GetField();
                    return field == null ? null : field.Type;
                }
                set
                {
                    if (Type != value)
                    {
                        _cardAdapter.SetModified();
                        _cardAdapter.Builder.SetFieldType(GetIndex(), value);
                        NotifyPropertyChanged(TYPE_PROPERTY);
                        // The Is and Can properties are computed from Type, so each one is
                        // re-announced when Type changes.
                        NotifyPropertyChanged(IS_PASSWORD_PROPERTY);
                        NotifyPropertyChanged(IS_HIDDEN_PROPERTY);
                        NotifyPropertyChanged(IS_LOGIN_PROPERTY);
                        NotifyPropertyChanged(CAN_INSERT_LOGIN_PROPERTY);
                        NotifyPropertyChanged(CAN_SELECT_DATE_PROPERTY);
                    }
                }
            }

            public string Autofill
            {
                get
                {
                    XField field = GetField();
                    return field == null ? null : field.Autofill;
                }
                set
                {
                    if (Autofill != value)
                    {
                        _cardAdapter.SetModified();
                        _cardAdapter.Builder.SetFieldAutofill(GetIndex(), value);
                        NotifyPropertyChanged(AUTOFILL_PROPERTY);
                    }
                }
            }

            /// <summary>
            /// Example: type "pin" gives IsHidden true but IsPassword false.
            /// </summary>
            public bool IsHidden
            {
                get
                {
                    return (Type == "password") || (Type == "pin") || (Type == "secret");
                }
            }

            public bool IsPassword
            {
                get
                {
                    return Type == "password";
                }
            }

            public bool IsLogin
            {
                get
                {
                    return Type == "login";
                }
            }

            public bool CanInsertLogin
            {
                get
                {
                    return (Type == "login") || (Type == "email");
                }
            }

            public bool CanSelectDate
            {
                get
                {
                    return (Type == "date") || (Type == "expiry");
                }
            }

            public FieldAdapter(CardAdapter cardAdapter)
            {
                _cardAdapter = cardAdapter;
            }

            private int GetIndex()
            {
                // Returns -1 once this adapter has been removed from Fields.
                return _cardAdapter.Fields.IndexOf(this);
            }

            private XField GetField()
            {
                int index = GetIndex();
                if ((index < 0) || (index >= _cardAdapter.Card.Fields.Count))
                {
                    return null;
                }

                return _cardAdapter.Card.Fields[index];
            }

            private void NotifyPropertyChanged(String propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// Every setter and mutator calls SetModified before touching Builder, and the Card getter
        /// rebuilds the snapshot on its next read.
        /// </summary>
        public class CardAdapter : INotifyPropertyChanged
        {
            public const String CARD_PROPERTY = "Card";
            public const String TITLE_PROPERTY = "Title";
            public const String AUTOFILL_PROPERTY = "Autofill";
            public const String NOTES_PROPERTY = "Notes";

            public event PropertyChangedEventHandler PropertyChanged;
            public XCard.Builder Builder
            {
                get;
                private set;
            }

            /// <summary>
            /// Null until Card is read, and reset to null by every SetModified.
            /// </summary>
            private XCard _card;
            public XCard Card 
            {
                get
                {
                    if (_card == null)
                    {
                        _card = Builder.Temporary();
                    }
                    return _card;
                }
            }

            /// <summary>
            /// 0 means unmodified; otherwise it holds the time in milliseconds of the first edit
            /// and is not overwritten by later edits.
            /// </summary>
            public long ModificationTime
            {
                get;
                private set;
            }

            public String Title
            {
                get
                {
                    return Card.Title;
                }
                set
                {
                    if (Card.Title != value)
                    {
                        SetModified();
                        Builder.SetTitle(value);
                        NotifyPropertyChanged(TITLE_PROPERTY);
                    }
                }
            }

            /// <summary>
            /// Unlike Title and Notes, this setter has no equality check, so any assignment marks
            /// the card modified.
            /// </summary>
            public String Symbol
            {
                get
                {
                    return Card.Symbol;
                }
                set
                {
                    SetModified();
                    Builder.SetSymbol(value);
                    NotifyPropertyChanged(CARD_PROPERTY);
                }
            }

            public String Color
            {
                get
                {
                    return Card.Color;
                }
                set
                {
                    SetModified();
                    Builder.SetColor(value);
                    NotifyPropertyChanged(CARD_PROPERTY);
                }
            }

            public Boolean? UseWebsiteIcon
            {
                get
                {
                    return Card.UseWebsiteIcon;
                }

                set
                {
                    // Card is read before SetModified and SetUseWebsiteIcon, so the check and the
                    // deleted URL reflect the state before this change.
                    if (CardIcon.ShouldUseWebsiteIcon(Card.UseWebsiteIcon) && !String.IsNullOrEmpty(Card.Website))
                    {
                        WebsiteIconModel.Instance.DeleteIcon(Card.Website);
                    }

                    SetModified();
                    Builder.SetUseWebsiteIcon(value);
                    NotifyPropertyChanged(CARD_PROPERTY);
                }
            }
            
            public Boolean? Autofill
            {
                get
                {
                    return Card.Autofill;
                }
                set
                {
                    SetModified();
                    Builder.SetAutofill(value);
                    // All field adapters are discarded and one new adapter is created per field in
                    // the rebuilt Card. Any FieldAdapter held elsewhere is no longer in Fields, so
                    // its getters return null.
                    Fields.Clear();
                    foreach (XField field in Card.Fields)
                    {
                        Fields.Add(new FieldAdapter(this));
                    }
                    NotifyPropertyChanged(AUTOFILL_PROPERTY);
                }
            }

            public Byte[] CustomIcon
            {
                get
                {
                    return Card.CustomIcon;
                }
                set
                {
                    SetModified();
                    Builder.SetCustomIcon(value);
                    NotifyPropertyChanged(CARD_PROPERTY);
                }
            }

            public ObservableCollection<FieldAdapter> Fields
            {
                get;
                private set;
            }

            public ObservableCollection<ImageAdapter> Images
            {
                get;
                private set;
            }

            public ObservableCollection<FileAdapter> Files
            {
                get;
                private set;
            }

            public ReadOnlyCollection<int> LabelIds
            {
                get
                {
                    return Card.LabelIds;
                }
                // This setter raises no PropertyChanged.
                set
                {
                    SetModified();
                    Builder.SetLabels(value);
                }
            }

            public String Notes
            {
                get
                {
                    return Card.Notes;
                }
                set
                {
                    if (Card.Notes != value)
                    {
                        SetModified();
                        Builder.SetNotes(value);
                        NotifyPropertyChanged(NOTES_PROPERTY);
                    }
                }
            }

            public CardAdapter(XCard card)
            {
                D.Func();
                // Starting at 0 makes a freshly opened card report IsModified false until its
                // first edit.
                ModificationTime = 0;
                Builder = new XCard.Builder(card);

                // One adapter is created per existing field, image and file, so position i in each
                // collection pairs with entry i of the card.
                Fields = new ObservableCollection<FieldAdapter>();
                foreach (XField field in card.Fields)
                {
                    Fields.Add(new FieldAdapter(this));
                }

                Images = new ObservableCollection<ImageAdapter>();
                foreach (XImage image in card.Images)
                {
                    Images.Add(new ImageAdapter(this));
                }

                Files = new ObservableCollection<FileAdapter>();
                foreach (XFile file in card.Files)
                {
                    Files.Add(new FileAdapter(this));
                }

                NotifyPropertyChanged(CARD_PROPERTY);
            }

            public bool IsModified()
            {
                return ModificationTime != 0;
            }

            /// <summary>
            /// Only the first call records a time, but every call clears the cached snapshot.
            /// </summary>
            public void SetModified()
            {
                if (ModificationTime == 0)
                {
                    ModificationTime = MiscUtils.CurrentTimeMillis();
                }
                _card = null;
            }

            /// <summary>
            /// Applies two follow-up rules. A website field with an empty Title sets the Title to
            /// the website's domain. A cc-number field on a card still showing the default
            /// credit_card symbol derives the symbol from the number.
            /// </summary>
            public void OnFieldEditingCompleted(FieldAdapter field)
            {
                if((field != null) && (field.Type == "website") && String.IsNullOrEmpty(Title))
                {
                    SetDomainTitle();
                }

                if ((field != null) && (field.Autofill == "cc-number") && IsDefaultSymbol("credit_card"))
                {
                    SetCreditCardSymbol(field.Value);
                }

                NotifyPropertyChanged(CARD_PROPERTY);
            }

            private void SetDefaultSymbol(String symbol)
            {
                D.Func();
                if (symbol != Symbol)
                {
                    SetModified();
                    // Also resets the website-icon choice, so the new symbol is what gets shown.
                    Builder.SetSymbol(symbol).ResetUseWebsiteIcon();
                    NotifyPropertyChanged(CARD_PROPERTY);
                }
            }

            /// <summary>
            /// True only if the symbol matches, there is no custom icon and UseWebsiteIcon is
            /// unset. For example, symbol "credit_card" with UseWebsiteIcon false gives false
            /// because HasValue is true.
            /// </summary>
            private bool IsDefaultSymbol(String symbol)
            {
                if ((Symbol == symbol) && (CustomIcon == null) && !UseWebsiteIcon.HasValue)
                {
                    return true;
                }

                return false;
            }

            private void SetCreditCardSymbol(String number)
            {
                D.Func();
                if (!String.IsNullOrEmpty(number))
                {
                    // A null result from SymbolModel leaves the symbol unchanged.
                    String symbol = SymbolModel.GetCreditCardSymbol(number);
                    if (symbol != null)
                    {
                        SetDefaultSymbol(symbol);
                    }
                }
            }

            private void SetDomainTitle()
            {
                D.Func();
                // Reads the website from EditCardModel.Instance.Adapter, which matches this
                // adapter only while it is the one being edited.
                String website = EditCardModel.Instance.Adapter.Card.Website;

                if (!String.IsNullOrEmpty(website))
                {
                    String domain = MiscUtils.GetDomain(website);
                    if (!String.IsNullOrEmpty(domain))
                    {
                        Title = domain;
                    }
                }
            }

			public void AddField(String name, String value, String type)
			{
				SetModified();
                XField.Builder field = new XField.Builder().SetName(name).SetType(type).SetValue(value);
                // The autofill guess is applied only when Autofill is exactly true; null and false
                // skip it. The guess is made from a temporary Build of the field.
                if (Autofill == true)
                {
                    String autofill = AutofillUtils.GuessAutofill(field.Build());
                    field.SetAutofill(autofill);
                }

				Builder.AddField(field.Build());
			    // Appending one adapter keeps Fields the same length as the builder's field list.
			    Fields.Add(new FieldAdapter(this));
			}

            public void DeleteField(FieldAdapter fieldAdapter)
            {
                D.Func();
                // An adapter not found in Fields is ignored.
                int index = Fields.IndexOf(fieldAdapter);
                if (index != -1)
                {
                	DeleteField(index);
                }
			}
			
            public void DeleteField(int index)
            {
            	SetModified();
                Builder.DeleteField(index);
                Fields.RemoveAt(index);
                NotifyPropertyChanged(CARD_PROPERTY);
			}
			
			/// <summary>
			/// The same move is applied to both Builder and Fields so that adapter positions keep
			/// pointing at the right fields.
			/// </summary>
			public void MoveField(int from, int to)
			{
				SetModified();
                Builder.MoveField(from, to);
                Fields.Move(from, to);
			}

            public void AddImage(Byte[] image)
            {
                SetModified();
                Builder.AddImage(image);
                Images.Add(new ImageAdapter(this));
            }

            /// <summary>
            /// As with DeleteFile, an unknown adapter is ignored and leaves the card unmodified.
            /// </summary>
            public void DeleteImage(ImageAdapter imageAdapter)
            {
                int index = Images.IndexOf(imageAdapter);
                if (index != -1)
                {
                    SetModified();
                    Builder.DeleteImage(index);
                    Images.RemoveAt(index);
                }
            }

            public void AddFile(String name, Byte[] data)
            {
                SetModified();
                Builder.AddFile(name, data);
                Files.Add(new FileAdapter(this));
            }

            public void DeleteFile(FileAdapter fileAdapter)
            {
                int index = Files.IndexOf(fileAdapter);
                if (index != -1)
                {
                    SetModified();
                    Builder.DeleteFile(index);
                    Files.RemoveAt(index);
                }
            }

            private void NotifyPropertyChanged(String propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// Sorts by TimeStamp only. A null comparand sorts before this pair, and any other type
        /// throws.
        /// </summary>
        private class TimeStampLoginPair : IComparable
        {
            public long TimeStamp
            { 
				get; 
				set; 
			}
			
            public String Login
            {
                get;
                set;
            }

            public int CompareTo(Object another)
            {
                if (another == null)
                {
                    return 1;
                }
                else
                {
                    TimeStampLoginPair pair = another as TimeStampLoginPair;
                    if (pair != null)
                    {
                        return TimeStamp.CompareTo(pair.TimeStamp);
                    }
                    else
                    {
                        throw new ArgumentException("Object is not a TimeStampLoginPair");
                    }
                }
            }
        }

		private const int MAX_RECENT_LOGINS_COUNT = 5;

		public static EditCardModel Instance
		{
			get
			{
				return lazy.Value;
			}
		}

		public EditCardModel.CardAdapter Adapter
		{
			get;
			private set;
		}

		private EditCardModel()
		{
			D.Func();
		}

		/// <summary>
		/// An unknown id returns false and leaves the previous Adapter in place.
		/// </summary>
		public bool EditCard(int cardId)
		{
			D.Func(cardId);
			XCard card = Model.Instance.GetCard(cardId);
			if (card == null)
			{
				return false;
			}

			this.Adapter = new EditCardModel.CardAdapter(card);
			return true;
		}

		/// <summary>
		/// A found template is copied with IsTemplate false, Id 0, and Autofill and Title cleared.
		/// An unknown templateId gives a blank card. Either way, the current label is then applied.
		/// </summary>
		public void EditNewCard(int templateId)
		{
			D.Func(templateId);
			XCard template = Model.Instance.GetCard(templateId);
			XCard.Builder b;
            if (template != null)
            {
                b = new XCard.Builder(template).SetIsTemplate(false).SetId(0).SetAutofill(null).SetTitle(null);
            }
            else
            {
                b = new XCard.Builder();
            }

			this.AddCurrentLabel(b);
			this.Adapter = new EditCardModel.CardAdapter(b.Build());
		}

		public void EditNewNote()
		{
			D.Func();
			XCard.Builder b = new XCard.Builder().SetType("note").SetSymbol("note");
			this.AddCurrentLabel(b);
			this.Adapter = new EditCardModel.CardAdapter(b.Build());
		}

		/// <summary>
		/// A user label is attached to the new card. When the current label id is -5, the card is
		/// starred instead. Any other label adds nothing.
		/// </summary>
		private void AddCurrentLabel(XCard.Builder b)
		{
			D.Func();
			int currentLabelId = LabelListModel.Instance.CurrentLabelId;
			if (MLabelFactory.IsUserLabel(currentLabelId))
			{
				b.AddLabel(currentLabelId);
			}
			else
			{
				if (currentLabelId == -5)
				{
					b.SetHasStar(true);
				}
			}
		}

		public void EditNewTemplate()
		{
			D.Func();
			XCard card = new XCard.Builder().SetIsTemplate(true).Build();
			this.Adapter = new EditCardModel.CardAdapter(card);
		}

		public int SaveCard()
		{
			D.Func();
			int cardId = 0;
			Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
			{
				Boolean? autofill = Adapter.Autofill;
				// When Adapter.Autofill is true or null, that value is set again on the builder
				// before ScoreAndBuild. When it is false, the builder is left as it is.
				if(autofill != false)
    			{
    				Adapter.Builder.SetAutofill(autofill);
    			}
                XCard card = Adapter.Builder.ScoreAndBuild();
                cardId = Model.Instance.SaveCard(card);
                return true;
			}));

			return cardId;
		}

		public int SaveCardAsTemplate(String title)
		{
			D.Func();
			// Built outside the transaction with Build rather than ScoreAndBuild.
			XCard card = Adapter.Builder.Build();
			int cardId = 0;
			Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
			{
				cardId = Model.Instance.SaveCardAsTemplate(card, title);
				return true;
			}));
			return cardId;
		}

		/// <summary>
		/// Collects logins from cards accepted by label -1, sorts them by timestamp in ascending
		/// order, then walks from the newest, skipping repeats and stopping at
		/// MAX_RECENT_LOGINS_COUNT. Example: a at time 1, b at time 3 and a at time 5 give [a, b].
		/// </summary>
		public List<String> GetRecentLogins()
		{
			D.Func();
			List<TimeStampLoginPair> logins = new List<TimeStampLoginPair>();
			MLabel label = MLabelFactory.CreateLabel(-1);
			foreach (XCard card in Model.Instance.Cards)
			{
				if (label.ContainsCard(card))
				{
					String login = card.Login;
					// Ignore logins generated for merge testing
					if (!String.IsNullOrEmpty(login) && !login.Contains("john555"))
					{
						logins.Add(new TimeStampLoginPair() { TimeStamp = card.TimeStamp, Login = login });
					}
				}
			}
			logins.Sort();

			List<String> recentLogins = new List<string>();

			// Walking backwards yields the newest logins first, and the Contains check keeps only
			// each login's most recent occurrence.
			for (int i = logins.Count - 1; i >= 0; --i)
			{
				if (!recentLogins.Contains(logins[i].Login))
				{
					recentLogins.Add(logins[i].Login);
				}
				if (recentLogins.Count == MAX_RECENT_LOGINS_COUNT)
				{
					break;
				}
			}

			return recentLogins;
		}

		/// <summary>
		/// Constructs the singleton on first access to Instance.
		/// </summary>
		private static readonly Lazy<EditCardModel> lazy = new Lazy<EditCardModel>(() => new EditCardModel());
	}
}
