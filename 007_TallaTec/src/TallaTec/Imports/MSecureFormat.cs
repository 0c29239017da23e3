/*
 * Imports a CSV export from mSecure into an XDatabase, one card per data row. Convert reads the
 * stream with TextFieldParser and hands each row to AddLine. AddLine creates or reuses a label
 * from the first column and maps the type name in the second column, which may be localized, to
 * its English form. That English name picks the card symbol and the names given to the value
 * columns. Label ids and colors are cached by name in instance dictionaries that persist across
 * Convert calls until Reset clears them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;

namespace TallaTec.Imports
{
    public class MSecureFormat : ImportFormat
    {
        private const string NAME = "mSecure";

        private const string DEFAULT_EXT = ".csv";

        private const string EXPORT_INSTRUCTION =
            "- Start mSecure app on your computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'File' > 'Export' > 'CSV File...' in the menu\r\n" +
            "- Save the resulting CSV file";

        /// <summary>
        /// Column positions in each row are label, type, title and notes, followed by any number of
        /// value columns starting at index 4.
        /// </summary>
        private const int LABEL_INDEX = 0;
        private const int TYPE_INDEX = 1;
        private const int TITLE_INDEX = 2;
        private const int NOTES_INDEX = 3;
        private const int FIRST_FIELD_INDEX = 4;
        /// <summary>
        /// Number of names in each language block of TYPE_NAMES; GetTypeName folds any match onto
        /// the English block by taking the index modulo this count.
        /// </summary>
        private const int TYPE_COUNT = 19;

        /// <summary>
        /// Label name to the id returned when that label was added to the database, so every row
        /// with the same label shares one label.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Label name to the color picked when the name was first seen, so all cards under one
        /// label get the same color.
        /// </summary>
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        public override string Name
        {
            get { return NAME; }
        }

        public override string DefaultExt
        {
            get { return DEFAULT_EXT; }
        }

        public override string ExportInstruction
        {
            get { return EXPORT_INSTRUCTION; }
        }

        /// <summary>
        /// Keyed by English type name only. Birthdays, Clothes Size and Note have no entry, and
        /// Voice Mail and Calling Cards both map to phone.
        /// </summary>
        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            {"Credit Cards", "credit_card"},
            {"Bank Accounts", "bank"},
            {"Web Logins", "web_site"},
            {"Voice Mail", "phone"},
            {"Vehicle Info", "car"},
            {"Registration Codes", "cd"},
            {"Prescriptions", "health_insurance"},
            {"Memberships", "membership"},
            {"Insurance", "insurance"},
            {"Identity", "user"},
            {"Passport", "passport"},
            {"Social Security", "social_security"},
            {"Frequent Flyer", "airplane"},
            {"Email Accounts", "email"},
            {"Combinations", "lock"},
            {"Calling Cards", "phone"}
        };

        /// <summary>
        /// Names given, in order, to the value columns of each English type. Note has no entry, so
        /// it and any unrecognized type fall back to the fifteen generic names under Unassigned.
        /// </summary>
        private static readonly Dictionary<string, string[]> FIELD_NAMES = new Dictionary<string, string[]>
        {
            {"Bank Accounts", new[] {"Account Number", "PIN", "Name", "Branch", "Phone No."}},
            {"Birthdays", new[] {"Date"}},
            {"Calling Cards", new[] {"Access No.", "PIN"}},
            {"Clothes Size", new[] {"Shirt Size", "Pant Size", "Shoe Size", "Dress Size"}},
            {"Combinations", new[] {"Code"}},
            {"Credit Cards", new[] {"Card No.", "Expiration Date", "Name", "PIN", "Bank", "Security Code"}},
            {"Email Accounts", new[] {"Username", "Password", "POP3 Host", "SMTP Host"}},
            {"Frequent Flyer", new[] {"Number", "URL", "Username", "Password", "Mileage"}},
            {
                "Identity",
                new[]
                {
                    "First Name",
                    "Last Name",
                    "Nick Name",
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
            {"Insurance", new[] {"Policy No.", "Group No.", "Insured", "Date", "Phone No."}},
            {"Memberships", new[] {"Account No.", "Name", "Date"}},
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
                    "Expiration",
                    "Place of Birth"
                }
            },
            {"Prescriptions", new[] {"RX Number", "Name", "Doctor", "Pharmacy", "Phone No."}},
            {"Registration Codes", new[] {"Number", "Date"}},
            {"Social Security", new[] {"Name", "Number"}},
            {"Vehicle Info", new[] {"License No.", "VIN", "Date Purchased", "Tire Size"}},
            {"Voice Mail", new[] {"Access No.", "PIN"}},
            {"Web Logins", new[] {"URL", "Username", "Password"}},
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
        /// Type names as they appear in exports in each language, in blocks of TYPE_COUNT. Every
        /// block must keep the English order, because a name's position inside its block is what
        /// identifies the type. A name listed in two blocks, such as Frequent Flyer in English and
        /// German, resolves to its first occurrence, which lands on the same type.
        /// </summary>
        private static readonly string[] TYPE_NAMES =
        {
            "Bank Accounts", "Birthdays", "Calling Cards", "Clothes Size", "Combinations", "Credit Cards",
            "Email Accounts", "Frequent Flyer", "Identity", "Insurance", "Memberships", "Note", "Passport",
            "Prescriptions", "Registration Codes",
            "Social Security", "Vehicle Info", "Voice Mail", "Web Logins",
            // RU
            "Банковские счета", "Дни рождения", "Телефонные карты", "Размер одежды", "Комбинации", "Кредитные карты",
            "Учетные записи электронной почты", "Часто летающий пассажир", "Удостоверение личности", "Страхование",
            "Членство", "Заметка", "Паспорт", "Предписания", "Коды регистрации", "Социальное обеспечение",
            "Данные об автомобиле", "Голосовая почта", "Сайты Интернет",
            // DE
            "Bankkonten", "Geburtstage", "Telefon-Karten", "Kleidergröße", "Kombinationen", "Kreditkarten",
            "E-Mail-Konten", "Frequent Flyer", "Identität", "Versicherung", "Mitgliedschaften", "Hinweis", "Reisepass",
            "Rezepte", "Registrierungscodes", "Soziale Sicherheit", "Fahrzeug-Info", "Sprachmitteilung",
            "Web-Anmeldungen",
            // ES
            "Cuentas bancarias", "Cumpleaños", "Tarjetas de llamada", "Talla de ropa", "Combinaciones",
            "Tarjetas de crédito",
            "Correos electrónicos", "Viajero frecuente", "Identidad", "Seguro", "Asociaciones", "Nota", "Pasaporte",
            "Recetas", "Códigos de registro", "Seguridad social", "Info. de vehículo", "Correo de voz",
            "Inicios de sesión",
            // FR
            "Comptes bancaires", "Anniversaires", "Cartes d'appel", "Taille des vêtements", "Combinaisons",
            "Cartes de crédit", "Comptes de courrier électronique", "Voyageur fréquent", "Identité", "Assurance", "Associations", "Note", "Passeport",
            "Ordonnances", "Codes d'enregistrement", "Sécurité sociale", "Fiche de véhicule", "Messagerie vocale",
            "Identifiants web",
            // IT
            "Conti bancari", "Compleanni", "Biglietti da visita", "Taglia abbigliamento", "Combinazioni",
            "Carte di credito", "Account email", "Frequent flyer", "Identità", "Assicurazione", "Iscrizioni", "Nota", "Passaporto", 
            "Prescrizioni", "Codici di registrazione", "SSN", "Info sul veicolo", "Segreteria telefonica", "Accessi web",
            // JA
            "銀行口座", "誕生日", "テレフォンカード", "洋服のサイズ", "コンビネーション", "クレジットカード", "電子メールアカウント",
            "航空会社顧客優遇サービス", "身元", "保険", "メンバーシップ", "メモ", "パスポート", "処方箋", "登録番号", "社会保障",
            "車両情報", "ボイスメール", "ウェブログイン",
            // KO
            "은행 구좌", "생일", "콜링 카드", "옷 사이즈", "조합", "신용카드", "이메일 계정", "항공사 상용고객", "ID", "보험",
            "회원제", "노트", "여권", "처방전", "등록 코드", "사회 보장", "자동차 정보", "음성 메시지", "웹 로그인",
            // PL
            "Konta Bankowe", "Urodziny", "Karty telefoniczne", "Rozmiary ubrań", "Połączenia", "Karty kredytowe", 
            "Konta Emailowe", "Program Frequent Flye", "Tożsamość", "Ubezpieczenia", "Członkostwa", "Notatki", "Paszport", 
            "Recepty", "Kody rejestracyjn", "Numer PESEL", "Dane pojazdów", "Poczta głosowa", "Loginy internetow",
            // PT
            "Contas Bancárias", "Aniversários", "Cartões Telefônicos", "Tamanho de Roupas", "Combinações",
            "Cartões de Crédito",
            "Contas de E-mail", "Programas de Milhas", "Identidade", "Segurança", "Membros", "Nota", "Passaporte",
            "Prescrições", "Códigos de Registro", "CPF", "Informações do Veículo", "Caixa Postal (Voz)", "Sites"
        };

        /// <summary>
        /// Without this, a later import would take cached ids of labels created by the previous
        /// import and would add no new label for those names.
        /// </summary>
        public override void Reset()
        {
            D.Func();

            _labelIds.Clear();
            _colors.Clear();
        }

        /// <summary>
        /// Cards are added as each row is read, so rows before a failing row stay in the database.
        /// </summary>
        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            using (var parser = new TextFieldParser(new StreamReader(stream, Encoding.Default)))
            {
                parser.TextFieldType = FieldType.Delimited;
                var ti = Thread.CurrentThread.CurrentCulture.TextInfo;
                // A field ends at either a comma or the current culture's list separator, e.g.
                // both , and ; in a culture whose list separator is a semicolon.
                parser.Delimiters = new[] {",", ti.ListSeparator};
                while (!parser.EndOfData)
                {
                    // Read in the fields for the current line
                    try
                    {
                        var fields = parser.ReadFields();
                        AddLine(database, fields);
                    }
                    catch (Exception ex)
                    {
                        // Handling the exception per row lets one unreadable or rejected line be
                        // skipped while the rest of the file still imports.
                        D.Error(ex);
                    }
                }
            }
        }

        private void AddLine(XDatabase database, string[] msFields)
        {
            D.Func();

            // A row shorter than four columns lacks the notes column and is skipped. A row of
            // exactly four becomes a card with no value fields.
            if (msFields.Length < 4)
            {
                return;
            }

            var labelName = msFields[LABEL_INDEX];
            // The label must be added before the builder runs, because GetCardColor reads the
            // color that AddLabel stores for a new name.
            var labelId = AddLabel(database, labelName);
            // The type name is normalized once here and then feeds both the symbol lookup and the
            // field-name lookup.
            var typeName = GetTypeName(msFields[TYPE_INDEX]);

            var builder = new XCard.Builder()
                .SetTitle(msFields[TITLE_INDEX])
                .SetSymbol(GetCardSymbol(typeName, SYMBOLS, false))
                .SetColor(GetCardColor(labelName))
                .SetNotes(GetNotesText(msFields[NOTES_INDEX]));

            var fieldNames = GetFieldNames(typeName);

            // Value columns are named by position, and columns past the end of the name list get a
            // null name. For example, a Web Logins row with seven columns yields URL, Username and
            // Password.
            for (var i = FIRST_FIELD_INDEX; i < msFields.Length; i++)
            {
                string fieldName = null;
                if ((fieldNames != null) && (i - FIRST_FIELD_INDEX < fieldNames.Length))
                {
                    fieldName = fieldNames[i - FIRST_FIELD_INDEX];
                }
                builder.AddField(fieldName, msFields[i], GuessFieldType(fieldName));
            }

            builder.AddLabel(labelId);

            AddToDatabase(database, builder.Build());
        }

        private string GetNotesText(string text)
        {
            // Turns each literal backslash-n pair in the notes column into a newline, so "a\nb"
            // becomes two lines.
            return text.Replace(@"\n", "\n");
        }

        private string GetTypeName(string name)
        {
            // The match is exact and case-sensitive; an unlisted name is returned unchanged.
            // Example: "Кредитные карты" sits at index 24, and 24 % 19 = 5 gives "Credit Cards".
            var index = Array.FindIndex(TYPE_NAMES, n => n == name);
            if (index != -1)
            {
                return TYPE_NAMES[index % TYPE_COUNT];
            }
            return name;
        }

        private int AddLabel(XDatabase database, string name)
        {
            D.Func();

            int id;
            // On first sight of a name a label is created and given the next color, and later rows
            // reuse both. An empty name is stored the same way.
            if (!_labelIds.ContainsKey(name))
            {
                var label = new XLabel.Builder().SetName(name).Build();
                id = AddToDatabase(database, label);
                _labelIds.Add(name, id);
                _colors.Add(name, GetNextColor());
            }
            else
            {
                id = _labelIds[name];
            }

            return id;
        }

        private string[] GetFieldNames(string typeName)
        {
            // Null or empty type names also get the Unassigned list, so the result is never null.
            if (!string.IsNullOrEmpty(typeName) && FIELD_NAMES.ContainsKey(typeName))
            {
                return FIELD_NAMES[typeName];
            }

            return FIELD_NAMES["Unassigned"];
        }

        private string GetCardColor(string labelName)
        {
            // An empty label name gets dark_green even though AddLabel stored a color for it,
            // because the emptiness check comes first.
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
            {
                return _colors[labelName];
            }

            return "dark_green";
        }
    }
}
