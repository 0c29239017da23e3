/*
 * Holds the one card-editing session for the UI. An Edit* method loads or builds a card and wraps
 * it in a CardAdapter. The view binds to that adapter and to its field, image and file adapters.
 * SaveCard or SaveCardAsTemplate then writes the builder's contents back through the data source
 * inside a transaction. Every edit goes through the adapter's XCard.Builder, and Card is only a
 * cached snapshot built from it. Child adapters hold no data and find their item by their own
 * position in the adapter collections, so those collections must keep the same order and count as
 * the builder's lists.
 */
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Support;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace TallaTec.Ui.Models {
	public class EditCardModel {
		/// <summary>
		/// Captured once by the static initializer; because the field is readonly, later changes to
		/// the current source are not seen by this model.
		/// </summary>
		private static readonly DataSource DS = DataSourceFactory.GetCurrentSource();

		/// <summary>
		/// Lazy creates the single shared instance on first access to Instance; the private
		/// constructor keeps other code from making more.
		/// </summary>
		private static readonly Lazy< EditCardModel > LAZY = new Lazy< EditCardModel >( () => new EditCardModel() );

		public static EditCardModel Instance => LAZY.Value;

		/// <summary>
		/// Replaced by each Edit* call and read without a null check by the save methods, so one of
		/// the Edit* methods must run before saving.
		/// </summary>
		public CardAdapter Adapter { get; private set; }

		private EditCardModel() {
			this.Debug();
		}

		/// <summary>
		/// When no card has that id, this returns false and leaves the previous Adapter in place,
		/// so callers must check the result before using Adapter.
		/// </summary>
		public bool EditCard( int cardId ) {
			this.Debug( cardId );
			var card = DS.Model.GetCard( cardId );
			if ( card is null ) {
				return false;
			}

			Adapter = new CardAdapter( card );
			return true;
		}

		public void EditNewCard( int templateId ) {
			this.Debug( templateId );
			var template = DS.Model.GetCard( templateId );
			// A template that is missing or flagged deleted is restored from the source rather
			// than used as it is.
			if ( template is null || template.IsDeleted ) {
				template = DS.Model.RestoreTemplate( templateId );
			}

			XCard.Builder builder;
			// The copy gets id 0, stops being a template, and drops the template's autofill
			// setting and title.
			if ( template != null ) {
				builder = new XCard.Builder( template )
					.SetIsTemplate( false )
					.SetId( 0 )
					.SetAutofill( null )
					.SetTitle( null );
			}
			else {
				// Used when even the restore returned null: the new card starts empty.
				builder = new XCard.Builder();
			}

			// Only new cards and notes get the current label; EditCard leaves an existing card's
			// labels alone.
			AddCurrentLabel( builder );

			var card = builder.Build();
			Adapter = new CardAdapter( card );
		}

		public void EditNewNote() {
			this.Debug();
			var builder = new XCard.Builder()
				.SetType( "note" )
				.SetSymbol( "note" );
			AddCurrentLabel( builder );

			var card = builder.Build();
			Adapter = new CardAdapter( card );
		}

		/// <summary>
		/// Ties a new card to what the label list is showing. A user label is added to the card's
		/// labels, and the id -5 stars the card instead. Any other id adds nothing.
		/// </summary>
		private void AddCurrentLabel( XCard.Builder b ) {
			this.Debug();

			var lableId = LabelListModel.Instance.CurrentLabelId;
			if ( MLabelFactory.IsUserLabel( lableId ) ) {
				b.AddLabel( lableId );
			}
			else if ( lableId == -5 ) {
				b.SetHasStar( true );
			}
		}

		/// <summary>
		/// A new template starts empty and does not receive the current label that new cards and
		/// notes get.
		/// </summary>
		public void EditNewTemplate() {
			this.Debug();
			var card = new XCard.Builder()
				.SetIsTemplate( true )
				.Build();
			Adapter = new CardAdapter( card );
		}

		/// <summary>
		/// Returns the id reported by the data model's SaveCard; cardId stays 0 if the transaction
		/// body never runs to assign it.
		/// </summary>
		public int SaveCard() {
			this.Debug();
			var cardId = 0;
			DS.Model.ExecuteTransaction( model => {
				var autofill = Adapter.Autofill;
				// Only true and null are written back into the builder; for false the builder is
				// left as it is.
				if ( autofill != false ) {
					Adapter.Builder.SetAutofill( autofill );
				}

				var card = Adapter.Builder.ScoreAndBuild();
				cardId = model.SaveCard( card );
				return true;
			} );
			return cardId;
		}

		/// <summary>
		/// Unlike SaveCard, the card is built before the transaction starts and with Build rather
		/// than ScoreAndBuild, and the given title goes to the model with it.
		/// </summary>
		public int SaveCardAsTemplate( string title ) {
			this.Debug();
			var card = Adapter.Builder.Build();
			var cardId = 0;
			DS.Model.ExecuteTransaction( model => {
				cardId = model.SaveCardAsTemplate( card, title );
				return true;
			} );
			return cardId;
		}

		/// <summary>
		/// Holds no file data of its own: it reads the file at its own index in CardAdapter.Files
		/// from the current card snapshot.
		/// </summary>
		public class FileAdapter {
			private readonly CardAdapter _cardAdapter;

			public FileAdapter( CardAdapter cardAdapter ) {
				_cardAdapter = cardAdapter;
			}

			public string Name {
				get {
					var file = GetFile();
					return file?.Name;
				}
			}

			private XFile GetFile() {
				var index = _cardAdapter.Files.IndexOf( this );
				// An adapter missing from the collection gives -1, and a position past the card's
				// list also yields null, so Name reads as null instead of throwing.
				if ( index < 0 || index >= _cardAdapter.Card.Files.Count ) {
					return null;
				}

				return _cardAdapter.Card.Files[ index ];
			}
		}

		/// <summary>
		/// Uses the same position-based lookup as FileAdapter, against Images and the card's image
		/// list.
		/// </summary>
		public class ImageAdapter {
			private readonly CardAdapter _cardAdapter;

			public ImageAdapter( CardAdapter cardAdapter ) {
				_cardAdapter = cardAdapter;
			}

			public byte[] Data => GetImage().Data;

			private XImage GetImage() {
				var index = _cardAdapter.Images.IndexOf( this );
				if ( index < 0 || index >= _cardAdapter.Card.Images.Count ) {
					return null;
				}

				return _cardAdapter.Card.Images[ index ];
			}
		}

		/// <summary>
		/// Binds one card field for editing. Getters read the snapshot at this adapter's position
		/// in Fields. Setters mark the card modified, write to the builder at that position and
		/// raise change events. Setting an unchanged value does nothing, so re-binding the same
		/// text does not flag the card.
		/// </summary>
		public class FieldAdapter : INotifyPropertyChanged {
			private readonly CardAdapter _cardAdapter;

			public event PropertyChangedEventHandler PropertyChanged = delegate { };

			public const string NAME_PROPERTY = "Name";
			public const string VALUE_PROPERTY = "Value";
			public const string TYPE_PROPERTY = "Type";
			public const string AUTOFILL_PROPERTY = "Autofill";
			public const string IS_HIDDEN_PROPERTY = "IsHidden";
			public const string IS_PASSWORD_PROPERTY = "IsPassword";
			public const string IS_LOGIN_PROPERTY = "IsLogin";
			public const string CAN_INSERT_LOGIN_PROPERTY = "CanInsertLogin";
			public const string CAN_SELECT_DATE_PROPERTY = "CanSelectDate";

			public FieldAdapter( CardAdapter cardAdapter ) {
				_cardAdapter = cardAdapter;
			}

			public string Name {
				get { return GetField()?.Name; }
				set {
					if ( Name != value ) {
						_cardAdapter.SetModified();
						_cardAdapter.Builder.SetFieldName( GetIndex(), value );
						NotifyPropertyChanged( NAME_PROPERTY );
					}
				}
			}

			public string Value {
				get { return GetField()?.Value; }
				set {
					if ( Value != value ) {
						_cardAdapter.SetModified();
						// SetModified runs just before, so ModificationTime is already set here;
						// every field edited in one session is written with that same first-change
						// time.
						_cardAdapter.Builder.SetFieldValue( GetIndex(), value, _cardAdapter.ModificationTime );
						NotifyPropertyChanged( VALUE_PROPERTY );
					}
				}
			}

			public string Type {
				get { return GetField()?.Type; }
				set {
					// IsHidden, IsPassword, IsLogin, CanInsertLogin and CanSelectDate are all
					// computed from Type, so each is announced as changed too.
					if ( Type != value ) {
						_cardAdapter.SetModified();
						_cardAdapter.Builder.SetFieldType( GetIndex(), value );
						NotifyPropertyChanged( TYPE_PROPERTY );
						NotifyPropertyChanged( IS_PASSWORD_PROPERTY );
						NotifyPropertyChanged( IS_HIDDEN_PROPERTY );
						NotifyPropertyChanged( IS_LOGIN_PROPERTY );
						NotifyPropertyChanged( CAN_INSERT_LOGIN_PROPERTY );
						NotifyPropertyChanged( CAN_SELECT_DATE_PROPERTY );
					}
				}
			}

			public string Autofill {
				get { return GetField()?.Autofill; }
				set {
					if ( Autofill != value ) {
						_cardAdapter.SetModified();
						_cardAdapter.Builder.SetFieldAutofill( GetIndex(), value );
						NotifyPropertyChanged( AUTOFILL_PROPERTY );
					}
				}
			}

			/// <summary>
			/// The types "password", "pin" and "secret" count as hidden, while only "password"
			/// counts as IsPassword.
			/// </summary>
			public bool IsHidden =>
				Type == "password" || Type == "pin" ||
				Type == "secret";

			public bool IsPassword => Type == "password";

			public bool IsLogin => Type == "login";

			public bool CanInsertLogin => Type == "login" || Type == "email";

			public bool CanSelectDate => Type == "date" || Type == "expiry";

			/// <summary>
			/// The position in Fields is the field's identity, so any move or removal of adapters
			/// has to be done in the builder as well.
			/// </summary>
			private int GetIndex() {
				return _cardAdapter.Fields.IndexOf( this );
			}

			private XField GetField() {
				var index = GetIndex();
				if ( index < 0 || index >= _cardAdapter.Card.Fields.Count ) {
					return null;
				}

				return _cardAdapter.Card.Fields[ index ];
			}

			private void NotifyPropertyChanged( String propertyName ) {
				PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
			}
		}

		/// <summary>
		/// Wraps one card under edit. Every change goes into Builder, and Card is rebuilt from it
		/// when needed. ModificationTime records the first change. Fields, Images and Files hold
		/// one adapter per item, in the builder's order.
		/// </summary>
		public class CardAdapter : INotifyPropertyChanged {
			public const string CARD_PROPERTY = "Card";

			public event PropertyChangedEventHandler PropertyChanged = delegate { };

			private XCard _card;

			public XCard.Builder Builder { get; private set; }

			/// <summary>
			/// The temporary snapshot is cached until SetModified clears it, so repeated reads
			/// between edits do not rebuild the card.
			/// </summary>
			public XCard Card => _card ?? ( _card = Builder.Temporary() );

			/// <summary>
			/// Zero while nothing has changed; set to the current time on the first change and kept
			/// after that.
			/// </summary>
			public long ModificationTime { get; private set; }

			public const string TITLE_PROPERTY = "Title";

			public string Title {
				get => Card.Title;

				set {
					if ( Card.Title != value ) {
						SetModified();
						Builder.SetTitle( value );
						NotifyPropertyChanged( TITLE_PROPERTY );
					}
				}
			}

			/// <summary>
			/// Unlike Title and Notes, the Symbol, Color, UseWebsiteIcon and CustomIcon setters
			/// mark the card modified even for an equal value and announce the whole Card as
			/// changed.
			/// </summary>
			public string Symbol {
				get => Card.Symbol;

				set {
					SetModified();
					Builder.SetSymbol( value );
					NotifyPropertyChanged( CARD_PROPERTY );
				}
			}

			public string Color {
				get => Card.Color;

				set {
					SetModified();
					Builder.SetColor( value );
					NotifyPropertyChanged( CARD_PROPERTY );
				}
			}

			public bool? UseWebsiteIcon {
				get => Card.UseWebsiteIcon;

				set {
					// When CardIcon.ShouldUseWebsiteIcon accepts the current setting and the card
					// has a website, the icon stored for that website is deleted before the
					// builder is updated.
					if ( CardIcon.ShouldUseWebsiteIcon( Card.UseWebsiteIcon ) &&
					     !string.IsNullOrEmpty( Card.Website ) ) {
						WebsiteIconModel.Instance.DeleteIcon( Card.Website );
					}

					SetModified();
					Builder.SetUseWebsiteIcon();
					NotifyPropertyChanged( CARD_PROPERTY );
				}
			}

			public const string AUTOFILL_PROPERTY = "Autofill";

			public bool? Autofill {
				get => Card.Autofill;

				set {
					SetModified();
					Builder.SetAutofill( value );

					// The field adapters are replaced by fresh ones, one per field of the card
					// rebuilt after SetModified, so the count follows the builder after the
					// autofill change.
					Fields.Clear();
					foreach ( var _ in Card.Fields ) {
						Fields.Add( new FieldAdapter( this ) );
					}

					NotifyPropertyChanged( AUTOFILL_PROPERTY );
				}
			}

			public byte[] CustomIcon {
				get => Card.CustomIcon;

				set {
					SetModified();
					Builder.SetCustomIcon( value );
					NotifyPropertyChanged( CARD_PROPERTY );
				}
			}

			public ObservableCollection< FieldAdapter > Fields { get; private set; }

			public ObservableCollection< ImageAdapter > Images { get; private set; }

			public ObservableCollection< FileAdapter > Files { get; private set; }

			public ReadOnlyCollection< int > LabelIds {
				get => Card.LabelIds;

				set {
					SetModified();
					Builder.SetLabels( value );
				}
			}

			public const string NOTES_PROPERTY = "Notes";

			public string Notes {
				get => Card.Notes;

				set {
					if ( Card.Notes != value ) {
						SetModified();
						Builder.SetNotes( value );
						NotifyPropertyChanged( NOTES_PROPERTY );
					}
				}
			}

			/// <summary>
			/// Copies the card into a new builder and creates one child adapter per field, image
			/// and file so that positions line up; the adapter starts unmodified with time 0.
			/// </summary>
			public CardAdapter( XCard card ) {
				this.Debug();

				ModificationTime = 0;

				Builder = new XCard.Builder( card );

				Fields = new ObservableCollection< FieldAdapter >();
				foreach ( var unused in card.Fields ) {
					Fields.Add( new FieldAdapter( this ) );
				}

				Images = new ObservableCollection< ImageAdapter >();
				foreach ( var unused in card.Images ) {
					Images.Add( new ImageAdapter( this ) );
				}

				Files = new ObservableCollection< FileAdapter >();
				foreach ( var unused in card.Files ) {
					Files.Add( new FileAdapter( this ) );
				}

				NotifyPropertyChanged( CARD_PROPERTY );
			}

			public bool IsModified() {
				return ModificationTime != 0;
			}

			/// <summary>
			/// Called before each builder write. Clearing the cached snapshot makes the next Card
			/// read show that write, and the modification time is only set if it is still 0.
			/// </summary>
			public void SetModified() {
				if ( ModificationTime == 0 ) {
					ModificationTime = MiscUtils.CurrentTimeMillis( true );
				}

				_card = null;
			}

			/// <summary>
			/// Applies follow-up rules after a field edit. A website field fills an empty title
			/// from the website's domain. A cc-number field picks a symbol from the number while
			/// the card still shows the default credit_card symbol. The Card change is raised even
			/// when field is null.
			/// </summary>
			public void OnFieldEditingCompleted( FieldAdapter field ) {
				if ( field != null ) {
					if ( field.Type == "website" && string.IsNullOrEmpty( Title ) ) {
						SetDomainTitle();
					}

					if ( field.Autofill == "cc-number" && IsDefaultSymbol( "credit_card" ) ) {
						SetCreditCardSymbol( field.Value );
					}
				}

				NotifyPropertyChanged( CARD_PROPERTY );
			}

			/// <summary>
			/// Changes nothing when the symbol is already current; otherwise it also resets the
			/// website-icon choice.
			/// </summary>
			private void SetDefaultSymbol( string symbol ) {
				this.Debug();

				if ( symbol != Symbol ) {
					SetModified();
					Builder.SetSymbol( symbol ).ResetUseWebsiteIcon();
					NotifyPropertyChanged( CARD_PROPERTY );
				}
			}

			private bool IsDefaultSymbol( string symbol ) {
				// Counts as default only if the symbol matches and neither a custom icon nor a
				// website-icon choice is set, so a user's own icon survives edits to the card
				// number.
				return Symbol == symbol && CustomIcon == null && UseWebsiteIcon == null;
			}

			private void SetCreditCardSymbol( string number ) {
				this.Debug();

				if ( !string.IsNullOrEmpty( number ) ) {
					var cardSymbol = SymbolModel.GetCreditCardSymbol( number );
					if ( cardSymbol != null ) {
						SetDefaultSymbol( cardSymbol );
					}
				}
			}

			/// <summary>
			/// Goes through the Title setter, so the change is marked and announced; an empty
			/// website or domain leaves the title empty.
			/// </summary>
			private void SetDomainTitle() {
				this.Debug();

				var website = Instance.Adapter.Card.Website;
				if ( !string.IsNullOrEmpty( website ) ) {
					var domain = MiscUtils.GetDomain( website );
					if ( !string.IsNullOrEmpty( domain ) ) {
						Title = domain;
					}
				}
			}

			public void AddField( string name, string value, string type ) {
				SetModified();

				var fieldBuilder = new XField.Builder().SetName( name ).SetType( type ).SetValue( value );
				// An autofill hint is guessed from the new field's name, type and value only when
				// the card's autofill is true; with false or null the hint stays unset.
				if ( Autofill == true ) {
					var autofill = XAutofillUtils.GuessAutofill( fieldBuilder.Build() );
					fieldBuilder.SetAutofill( autofill );
				}

				Builder.AddField( fieldBuilder.Build() );

				// The adapter is appended after the builder holds the new field, so it resolves to
				// the last position.
				Fields.Add( new FieldAdapter( this ) );
			}

			public void DeleteField( FieldAdapter fieldAdapter ) {
				this.Debug();

				var index = Fields.IndexOf( fieldAdapter );
				if ( index != -1 ) {
					DeleteField( index );
				}
			}

			public void DeleteField( int index ) {
				SetModified();

				// The builder is updated before the collection, so when Fields raises its change,
				// the remaining adapters already resolve to the shifted positions.
				Builder.DeleteField( index );
				Fields.RemoveAt( index );

				NotifyPropertyChanged( CARD_PROPERTY );
			}

			public void MoveField( int from, int to ) {
				SetModified();

				// Both lists move the same item, so every adapter keeps pointing at its own field.
				Builder.MoveField( from, to );
				Fields.Move( from, to );
			}

			public void AddImage( byte[] image ) {
				SetModified();

				Builder.AddImage( image );
				Images.Add( new ImageAdapter( this ) );
			}

			/// <summary>
			/// An adapter not found in Images is ignored and the card is not marked modified;
			/// DeleteFile behaves the same way.
			/// </summary>
			public void DeleteImage( ImageAdapter imageAdapter ) {
				var index = Images.IndexOf( imageAdapter );
				if ( index != -1 ) {
					SetModified();

					Builder.DeleteImage( index );
					Images.RemoveAt( index );
				}
			}

			public void AddFile( string name, byte[] data ) {
				SetModified();

				Builder.AddFile( name, data );
				Files.Add( new FileAdapter( this ) );
			}

			public void DeleteFile( FileAdapter fileAdapter ) {
				var index = Files.IndexOf( fileAdapter );
				if ( index != -1 ) {
					SetModified();

					Builder.DeleteFile( index );
					Files.RemoveAt( index );
				}
			}

			private void NotifyPropertyChanged( String propertyName ) {
				PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
			}
		}
	}
}
