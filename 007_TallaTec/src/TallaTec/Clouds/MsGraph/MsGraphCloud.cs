/*
 * Registers the Microsoft cloud under the id msgraph, hands its storage to an MsGraphDriver and
 * names MsGraph as the prefix of its older settings.
 */
using TallaTec.Database;
using TallaTec.Strings;
using TallaTec.Support;
using System;

namespace TallaTec.Clouds.MsGraph
{
    public class MsGraphCloud : Cloud
    {
        public MsGraphCloud( SyncModel databaseModel, bool shouldMigrate) : base( "msgraph", databaseModel, shouldMigrate) {
            D.Func();
            _driver = new MsGraphDriver( this, shouldMigrate);
        }

        protected override string OldSettingsPrefix {
            get {
                return "MsGraph";
            }
        }
    }
}
