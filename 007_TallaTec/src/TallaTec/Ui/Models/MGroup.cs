/*
 * Defines the list groups by id. MGroup gives each group a name, id, icon path and expanded state,
 * and MGroupFactory.CreateGroup maps each of the five id constants to its private subclass. Every
 * subclass reads its expanded flag from the application settings and saves the settings on each
 * change.
 */
using TallaTec.Properties;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Ui.Models {
	public abstract class MGroup {
		public const string TALLATEC_GROUP_ID = "tallatec";
		public const string LABELS_GROUP_ID = "labels";
		public const string CATEGORIES_GROUP_ID = "categories";
		public const string SECURITY_GROUP_ID = "security";
		public const string SPECIAL_GROUP_ID = "special";

		public abstract string Name { get; }
		public abstract string Id { get; }
		public abstract string IconName { get; }
		public abstract bool IsExpanded { get; set; }

		/// <summary>
		/// For example, IconName "labels_group.png" gives "/Images/labels_group.png"; subclasses
		/// may override this path.
		/// </summary>
		public virtual string IconSource => $"/Images/{IconName}";

		public override string ToString() {
			return $"MGroup '{Id}'";
		}
	}

	public class MGroupFactory {
		private MGroupFactory() {
		}

		/// <summary>
		/// Ids are compared exactly and case-sensitively; any other id, including null, returns
		/// null, so callers must handle a missing group.
		/// </summary>
		public static MGroup CreateGroup( string groupId ) {
			if ( groupId == MGroup.TALLATEC_GROUP_ID ) {
				return new TallaTecGroup();
			}

			if ( groupId == MGroup.LABELS_GROUP_ID ) {
				return new LabelsGroup();
			}

			if ( groupId == MGroup.SECURITY_GROUP_ID ) {
				return new SecurityGroup();
			}

			if ( groupId == MGroup.SPECIAL_GROUP_ID ) {
				return new SepcialGroup();
			}

			if ( groupId == MGroup.CATEGORIES_GROUP_ID ) {
				return new CategoriesGroup();
			}

			return null;
		}

		private class TallaTecGroup : MGroup {
			public override string Name => MiscUtils.GetAppName();

			public override string Id => TALLATEC_GROUP_ID;

			public override string IconName => "tallatec_group.png";

			public override bool IsExpanded {
				get => Settings.Default.IsTallaTecExpanded;

				// Saving on every toggle stores the expanded state right away, so it is kept
				// between runs; the other groups do the same with their own flags.
				set {
					Settings.Default.IsTallaTecExpanded = value;
					Settings.Default.Save();
				}
			}
		}

		private class LabelsGroup : MGroup {
			public override string Name => StringModel.GetString( "labels_group" );

			public override string Id => LABELS_GROUP_ID;

			public override string IconName => "labels_group.png";

			public override bool IsExpanded {
				get => Settings.Default.IsLabelsExpanded;

				set {
					Settings.Default.IsLabelsExpanded = value;
					Settings.Default.Save();
				}
			}
		}

		private class CategoriesGroup : MGroup {
			public override string Name => StringModel.GetString( "categories_group" );

			public override string Id => CATEGORIES_GROUP_ID;

			public override string IconName => "categories_group.png";

			public override bool IsExpanded {
				get => Settings.Default.IsCategoriesExpanded;

				set {
					Settings.Default.IsCategoriesExpanded = value;
					Settings.Default.Save();
				}
			}
		}

		private class SecurityGroup : MGroup {
			public override string Name => StringModel.GetString( "security_group" );

			public override string Id => SECURITY_GROUP_ID;

			public override string IconName => "security_group.png";

			public override bool IsExpanded {
				get => Settings.Default.IsSecurityExpanded;

				set {
					Settings.Default.IsSecurityExpanded = value;
					Settings.Default.Save();
				}
			}
		}

		private class SepcialGroup : MGroup {
			public override string Name => StringModel.GetString( "special_group" );

			public override string Id => SPECIAL_GROUP_ID;

			public override string IconName => "special_group.png";

			public override bool IsExpanded {
				get => Settings.Default.IsSpecialExpanded;

				set {
					Settings.Default.IsSpecialExpanded = value;
					Settings.Default.Save();
				}
			}
		}
	}
}
