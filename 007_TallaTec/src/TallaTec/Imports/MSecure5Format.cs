/*
 * Supplies the tables for a version 5 CSV export to MSecure4Format by overriding its hooks.
 * Symbols maps each record type to a card symbol, and FieldNames gives the field names for each
 * type. TypeNames and TypeCount describe the 22 known types, and GetEncoding selects UTF-8. The
 * class holds no conversion code of its own; everything else comes from the base class.
 */
using System.Collections.Generic;
using System.Text;

namespace TallaTec.Imports
{
    /// <summary>
    /// Changes only the name, extension, instructions, tables and encoding of the base format.
    /// </summary>
    internal class MSecure5Format : MSecure4Format
    {
        private const string NAME = "mSecure 5";
        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
            "- Start mSecure app on your computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Click 'Settings' gear and select 'Backup'\r\n" +
            "- Press 'Export all records to CSV file' button\r\n" +
            "- Save the resulting CSV file";

        /// <summary>
        /// Record type to card symbol, keyed by the same 22 strings as TYPE_NAMES. Several types
        /// share a symbol: Drivers License, Identity and Outdoor License map to "user"; Calling
        /// Card and Voice Mail to "phone"; and Membership and Reward Program to "membership". Keys
        /// compare case-sensitively.
        /// </summary>
        private static readonly Dictionary<string, string> SYMBOLS =
            new Dictionary<string, string>
            {
                {"Bank Account", "bank"},
                {"Calling Card", "phone"},
                {"Combination", "lock"},
                {"Credit Card", "credit_card"},
                {"Drivers License", "user"},
                {"Email Account", "email"},
                {"Frequent Flyer", "airplane"},
                {"Identity", "user"},
                {"Insurance Info", "insurance"},
                {"Login", "web_site"},
                {"Membership", "membership"},
                {"Outdoor License", "user"},
                {"Passport", "passport"},
                {"Prescription", "health_insurance"},
                {"Registration Code", "cd"},
                {"Reward Program", "membership"},
                {"Router Settings", "wifi"},
                {"Secure Note", "note"},
                {"Social Security", "social_security"},
                {"Software License", "key"},
                {"Vehicle Info", "car"},
                {"Voice Mail", "phone"}
            };

        /// <summary>
        /// Field names for each record type. It has one key more than TYPE_NAMES, "Unassigned",
        /// whose fifteen names run from "Field 1" to "Field 15". "Secure Note" has an empty array,
        /// and Calling Card and Voice Mail share the same two names.
        /// </summary>
        private static readonly Dictionary<string, string[]> FIELD_NAMES =
            new Dictionary<string, string[]>
            {
                {
                    "Bank Account",
                    new[]
                    {
                        "Account Number",
                        "PIN",
                        "Name",
                        "Branch",
                        "Routing Number",
                        "Account Type",
                        "Phone Number"
                    }
                },
                {"Calling Card", new[] {"Access No.", "PIN"}},
                {"Combination", new[] {"Code"}},
                {
                    "Credit Card",
                    new[]
                    {
                        "Card Number",
                        "Expiration Date",
                        "Security Code",
                        "Name on Card",
                        "PIN",
                        "Issuing Bank",
                        "Phone Number",
                        "Billing Address"
                    }
                },
                {
                    "Drivers License",
                    new[]
                    {
                        "Full Name",
                        "Date of Birth",
                        "Number",
                        "State",
                        "Issue Date",
                        "Expirationn Date"
                    }
                },
                {
                    "Email Account",
                    new[]
                    {
                        "Username",
                        "Password",
                        "Incoming Mail Server",
                        "Incoming Port",
                        "Outgoing Mail Server",
                        "Outgoing Port",
                        "POP3 Host",
                        "SMTP Host"
                    }
                },
                {"Frequent Flyer", new[] {"Number", "URL", "Username", "Password", "Mileage"}},
                {
                    "Identity",
                    new[]
                    {
                        "First Name",
                        "Last Name",
                        "Nickname",
                        "Birthdate",
                        "Company",
                        "Title",
                        "Address",
                        "Address2",
                        "City",
                        "State",
                        "Country",
                        "Zip",
                        "Home Phone",
                        "Office Phone",
                        "Mobile Phone",
                        "Email",
                        "Email2",
                        "Skype",
                        "Website"
                    }
                },
                {"Insurance Info", new[] {"Policy Number", "Group Number", "Insured", "Date", "Phone Number"}},
                {"Login", new[] {"Website", "Username", "Password"}},
                {"Membership", new[] {"Member ID", "Name", "Start Date", "Expiration Date"}},
                {
                    "Outdoor License",
                    new[]
                    {
                        "Number",
                        "Issue Date",
                        "Expiration Date",
                        "Approved Wildlife",
                        "max Quota",
                        "State",
                        "Country"
                    }
                },
                {
                    "Passport",
                    new[]
                    {
                        "Name",
                        "Number",
                        "Type",
                        "Issuing Country",
                        "Issuing Authority",
                        "Nationality",
                        "Issue Date",
                        "Expiration Date",
                        "Place of Birth"
                    }
                },
                {"Prescription", new[] {"RX Number", "Name", "Doctor", "Pharmacy", "Phone Number"}},
                {"Registration Code", new[] {"Code", "Registration Date"}},
                {
                    "Reward Program",
                    new[]
                    {
                        "Member Name",
                        "Member ID",
                        "Rewards URL",
                        "Username",
                        "Password",
                        "Company",
                        "Phone No."
                    }
                },
                {
                    "Router Settings",
                    new[]
                    {
                        "Password",
                        "IP Address",
                        "Network Name",
                        "Network Password",
                        "Security Type"
                    }
                },
                {"Secure Note", new string[] { }},
                {"Social Security", new[] {"Name", "Number"}},
                {
                    "Software License",
                    new[]
                    {
                        "License Key",
                        "Licensed To",
                        "Registered Email",
                        "Company",
                        "Download Link",
                        "Website",
                        "Price Paid",
                        "Support Email",
                        "Purchase Date",
                        "Order Number"
                    }
                },
                {
                    "Vehicle Info", new[] {"License No.", "VIN", "Year", "Make", "Model", "", "Date Purchased", "Tire Size"}
                },
                {"Voice Mail", new[] {"Access No.", "PIN"}},
                {
                    "Unassigned",
                    new[]
                    {
                        "Field 1",
                        "Field 2",
                        "Field 3",
                        "Field 4",
                        "Field 5",
                        "Field 6",
                        "Field 7",
                        "Field 8",
                        "Field 9",
                        "Field 10",
                        "Field 11",
                        "Field 12",
                        "Field 13",
                        "Field 14",
                        "Field 15"
                    }
                }
            };

        /// <summary>
        /// Equals the number of entries in TYPE_NAMES, which is 22. Changing one without the other
        /// makes the two disagree.
        /// </summary>
        private const int TYPE_COUNT = 22;

        /// <summary>
        /// The same 22 names as the keys of SYMBOLS, in alphabetical order. It does not include
        /// "Unassigned".
        /// </summary>
        private static readonly string[] TYPE_NAMES =
        {
            "Bank Account", "Calling Card", "Combination", "Credit Card", "Drivers License", "Email Account",
            "Frequent Flyer", "Identity", "Insurance Info", "Login", "Membership", "Outdoor License", "Passport",
            "Prescription", "Registration Code", "Reward Program", "Router Settings", "Secure Note", "Social Security",
            "Software License", "Vehicle Info", "Voice Mail"
        };

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        /// <summary>
        /// Each hook returns the shared static table itself, not a copy, so a change made through
        /// it would affect every instance.
        /// </summary>
        protected override Dictionary<string, string> Symbols()
        {
            return SYMBOLS;
        }

        /// <summary>
        /// Returned as is, including the "Unassigned" entry.
        /// </summary>
        protected override Dictionary<string, string[]> FieldNames()
        {
            return FIELD_NAMES;
        }

        protected override int TypeCount()
        {
            return TYPE_COUNT;
        }

        protected override string[] TypeNames()
        {
            return TYPE_NAMES;
        }

        /// <summary>
        /// Read by the base class instead of a fixed encoding, so this export is decoded as UTF-8.
        /// </summary>
        protected override Encoding GetEncoding()
        {
            return Encoding.UTF8;
        }
    }
}
