/*
 * Builds, once, one graph of grammar rules for email header text (person lists, sender fields,
 * dates and the separator lines that introduce quoted or forwarded messages) and exposes five
 * Grammar objects that each start parsing at a different rule of that graph. Every nonterminal is
 * created before any Rule is assigned, so rules can refer to symbols defined later or to
 * themselves. Rules are written with the GrammarTerm + and | operators, where a string operand
 * becomes a Keyword matched case-insensitively. They also use Concatenate, which sets
 * PermitWhitespace to false on its sequence. The person and datetime rules are reused inside the
 * header rules, so changing them changes what every parser accepts.
 */
using ZalsaRen.Analytics.EmailThreading.Parsing.Terminals;

namespace ZalsaRen.Analytics.EmailThreading.Parsing
{
    internal class MessageGrammar : Grammar
    {
        /// <summary>
        /// Each parser is a plain Grammar whose Root is set in the static constructor; all five
        /// share the same rule objects.
        /// </summary>
        public static readonly Grammar SenderFieldParser;
        public static readonly Grammar PersonListParser;
        public static readonly Grammar DateParser;
        public static readonly Grammar QuotationHeaderParser;
        public static readonly Grammar IgnoreHeaderParser;

        /// <summary>
        /// Runs once, before the first use of any static member; the readonly parser fields can
        /// only be assigned here.
        /// </summary>
        static MessageGrammar()
        {
            // Variables basicText, nameText, number, and hyphens are Terminals and can only be parsed out.
            var emailText = new TextLiteral("localPartText", "-a-z0-9!#$%&*+/=?^_`'{|}~.");
            // Matches one label of a domain; rDomain chains these labels around literal dots.
            var emailDomain = new TextLiteral("domainText", "-a-z0-9");
            var nameText = new TextLiteral("nameText", @"-&()_.\\\w", false, 1, true) {EndingDelimiters = " \t\r\n\x0b;,'\"/>@".ToCharArray()};
            var basicText = new TextLiteral("basicText", @"\w") {EndingDelimiters = " ".ToCharArray()};
            // Used for the word after @ in a garbage domain, after / in slash-style names, and as
            // the value of ou= and o= attributes.
            var designatorText = new TextLiteral("designatorText", @"a-z0-9") {EndingDelimiters = " /@\r\n\t,;>'".ToCharArray()};
            // The same comma-or-semicolon terminal separates persons in a list and the surname
            // from the given names in an inverted name, so a comma inside a person list fits
            // either rule.
            var emailNameSeparator = new TextLiteral("emailNameSeparator", ",;");
            var number = new TextLiteral("number", "0-9");
            // Hyphen runs bracket separator headers on both sides, in rQuotationHeader and
            // rIgnoreContent.
            var hyphens = new TextLiteral("hyphens", "-", false, 2);
            // Sign of a numeric time zone offset such as +0100.
            var plusMinus = new TextLiteral("plusMinus", "+-");

            // Inline Variables - does not keep track of the ParseNodes
            var quoteMarks = new[] {
                new System.Tuple<char, char>('<', '>'),
                new System.Tuple<char, char>('[', ']'),
                new System.Tuple<char, char>('\'', '\''),
                new System.Tuple<char, char>('\"', '\"')
            };

            /*******************************************************************/
            /* Begin Regular Grammar Rules                                     */
            /*******************************************************************/

            // Non-Term Variables - represents rules (defined below)
            var rPersonList = new NonTerminal("personList");
            var rPerson = new NonTerminal("person");
            var rAddress = new NonTerminal("address");
            var rQuotedAddress = new NonTerminal("quotedAddress");
            var rAddressPlusGarbage = new NonTerminal("addressPlusGarbage");
            var rEmailAddress = new NonTerminal("emailAddress");
            var rGarbageDomain = new NonTerminal("garbageDomain");
            var rDomain = new NonTerminal("domain");
            var rName = new NonTerminal("name");
            var rQuotedName = new NonTerminal("quotedName");
            var rInvertedName = new NonTerminal("invertedName");
            var rNameList = new NonTerminal("nameList");
            var rActualName = new NonTerminal("actualName");
            var rNamePart = new NonTerminal("namePart");
            var rInitial = new NonTerminal("initial");
            var rDistinguishedName = new NonTerminal("distinguishedName");
            var rQuotedDistinguishedName = new NonTerminal("quotedDistinguishedName");
            var rDistinguishedNamePlusGarbage = new NonTerminal("distinguishedNamePlusGarbage");
            var rActualDistinguishedName = new NonTerminal(" actualDistinguishedName");
            var rLdapAttribute = new NonTerminal("ldapAttribute");
            var rLdapCommonName = new NonTerminal("ldapCommonName");
            var rLdapOrganizationalUnit = new NonTerminal("ldapOrganizationalUnit");
            var rLdapOrganization = new NonTerminal("ldapOrganization");

            // A person list is a star ListRule of persons split by the comma-or-semicolon
            // terminal; rPerson has no Rule yet at this point, which works because the NonTerminal
            // object is what the list holds.
            rPersonList.Rule = Grammar.MakeStarRule(rPerson, emailNameSeparator);
            // Three shapes: an address optionally followed by a quoted address, a distinguished
            // name optionally followed by @designator, or a name optionally followed by an
            // address, distinguished name or quoted name. Empty makes each trailing part optional
            // by matching without consuming input. A display name followed by an address in angle
            // brackets takes the third branch, with rName and then rAddress through
            // rQuotedAddress.
            rPerson.Rule =
                (rAddress + (rQuotedAddress|Empty)) |
                (rDistinguishedName + (rGarbageDomain|Empty)) |
                (rName + (rAddress | rDistinguishedName | rQuotedName | Empty));
            rAddress.Rule = rQuotedAddress | rAddressPlusGarbage;
            // The address may sit inside any of the four bracket or quote pairs, and an
            // @designator may follow the closing mark.
            rQuotedAddress.Rule = MakeQuoteRule(rAddressPlusGarbage, quoteMarks, true) + (rGarbageDomain | Empty);

            // Concatenate keeps local part, @ and domain as one sequence with PermitWhitespace
            // false, unlike the + sequences used elsewhere.
            rEmailAddress.Rule = Concatenate(emailText, Key("@"), rDomain);
            // The recursion needs at least one dot: for a.b.c the first branch takes a and the
            // dot, then the inner rDomain matches b.c through the second branch; a single label
            // never matches.
            rDomain.Rule = Concatenate(emailDomain, Key("."), rDomain) |
                           Concatenate(emailDomain, Key("."), emailDomain);
            // Because + binds tighter than |, this is three alternatives: a mailto: prefix joined
            // directly to the address, an address followed by an @designator, and a bare address.
            rAddressPlusGarbage.Rule = Concatenate(Key("mailto:"), rEmailAddress) |
                                       rEmailAddress + rGarbageDomain |
                                       rEmailAddress;
            // An extra @ followed by one designator word, allowed after addresses, names and
            // distinguished names.
            rGarbageDomain.Rule = Key("@") + designatorText;

            // A name part, the separator, then more name parts, the shape of surname-first names
            // such as Surname, Given.
            rInvertedName.Rule = Concatenate(rNamePart + emailNameSeparator)+rNameList;
            rQuotedName.Rule = MakeQuoteRule(rActualName, quoteMarks, true);
            // Either name form may end in an @designator.
            rActualName.Rule =
                (rInvertedName + (rGarbageDomain | Empty)) |
                (rNameList + (rGarbageDomain | Empty));
            rName.Rule = rQuotedName | rActualName;
            // One or more name parts with no separator between them.
            rNameList.Rule = MakePlusRule(rNamePart);
            // Each name part is an initial, an @designator, or a plain name word.
            rNamePart.Rule = (rInitial | rGarbageDomain) | nameText;
            // Concatenate puts the dot right after the word, as in J.
            rInitial.Rule = Concatenate(nameText, Key("."));

            rDistinguishedName.Rule = rQuotedDistinguishedName | rDistinguishedNamePlusGarbage;
            // Unlike the address and name quote rules, this call leaves the redundancy argument at
            // its default of false.
            rQuotedDistinguishedName.Rule = MakeQuoteRule(rDistinguishedNamePlusGarbage, quoteMarks);
            rDistinguishedNamePlusGarbage.Rule = rActualDistinguishedName + (rGarbageDomain | Empty);
            // Three shapes, since + binds tighter than |: slash-separated LDAP attributes with an
            // optional leading slash (/cn=Name/ou=Unit), comma-separated attributes
            // (cn=Name,ou=Unit), or a name followed by one or more /designator parts
            // (Name/Unit/Org).
            rActualDistinguishedName.Rule =
                (Key("/") | Empty) + MakePlusRule(rLdapAttribute, Key("/")) |
                MakePlusRule(rLdapAttribute, Key(",")) |
                (rName + MakePlusRule(Key("/") + designatorText));
            // Keywords compare case-insensitively, so CN=, OU= and O= match too; only the common
            // name takes a full name, the other two take one designator word.
            rLdapAttribute.Rule = rLdapCommonName | rLdapOrganizationalUnit | rLdapOrganization;
            rLdapCommonName.Rule = Concatenate(Key("cn="), rName);
            rLdapOrganizationalUnit.Rule = Concatenate(Key("ou="), designatorText);
            rLdapOrganization.Rule = Concatenate(Key("o="), designatorText);

            /* ********************************************************* */
            /* Datetime                                                  */
            /* ********************************************************* */

            // Non-Term Variables - represents rules (defined below)
            var rDatetime = new NonTerminal("datetime");
            var rDate = new NonTerminal("date");
            var rLongDate = new NonTerminal("longDate");
            var rAmbiguousDate = new NonTerminal("ambiguousDate");
            var rLongDay = new NonTerminal("longDay");
            var rLongMonth = new NonTerminal("longMonth");
            var rDayNumber = new NonTerminal("dayNumber");
            var rMonthNumber = new NonTerminal("monthNumber");
            var rYear = new NonTerminal("year");
            var rTime = new NonTerminal("time");
            var rNumericTime = new NonTerminal("numericTime");
            var rHour = new NonTerminal("hour");
            var rMinute = new NonTerminal("minute");
            var rSecond = new NonTerminal("second");
            var rAmPm = new NonTerminal("amPm");
            var rTimeZoneExpr = new NonTerminal("timeZoneExpr");
            var rTimeZone = new NonTerminal("timeZone");
            var rLongTimeZone = new NonTerminal("longTimeZone");
            var rUtc = new NonTerminal("utc");
            

            // A date then a time, optionally joined by at or by a comma and at, a literal <no
            // date> marker, or the fixed layout weekday month daynumber hh:mm:ss year, as in Mon
            // Jan 5 10:20:30 followed by the year.
            rDatetime.Rule =
                (Key("<") + "no" + "date" + ">") |
                (rDate + rTime) |
                (rDate + "at" + rTime) |
                (rDate + "," + "at" + rTime) |
                (rLongDay + rLongMonth + rDayNumber + rHour + ":" + rMinute + ":" + rSecond + rYear);
            
            // An optional weekday, itself optionally followed by a comma, before a long or numeric
            // date; Monday, 5 January, <year> takes the second branch with the first rLongDate
            // form.
            rDate.Rule =
                (rLongDay + (rLongDate | rAmbiguousDate)) |
                (rLongDay + "," + (rLongDate | rAmbiguousDate)) |
                (rLongDate) | 
                (rAmbiguousDate);

            // Day number and month name in either order, the year optionally after a comma, or all
            // three joined by hyphens as in 5-Jan-<year>.
            rLongDate.Rule =
                (rDayNumber + rLongMonth + "," + rYear) |
                (rDayNumber + rLongMonth + rYear) |
                (rLongMonth + rDayNumber + "," + rYear) |
                (rLongMonth + rDayNumber + rYear) |
                (rDayNumber + "-" + rLongMonth + "-" + rYear) |
                (rLongMonth + "-" + rDayNumber + "-" + rYear); 

            // The three parts are plain number terminals, not day, month and year nonterminals, so
            // the tree does not say which is which.
            rAmbiguousDate.Rule =
                (number + "/" + number + "/" + number) | 
                (number + "-" + number + "-" + number);

            // The first alternative is wrapped in Key because the | operator needs a GrammarTerm
            // on its left; each later string becomes a Keyword and is appended to the same
            // OrExpression.
            rLongDay.Rule = Key("sunday") | "monday" | "tuesday" | "wednesday" | "thursday" | "friday" | "saturday" |
                            "sun" | "mon" | "tue" | "wed" | "thu" | "fri" | "sat" | "thur" | "tues";

            // May appears once because its full name is already three letters.
            rLongMonth.Rule = Key("january") | "february" | "march" | "april" | "may" | "june"
                              | "july" | "august" | "september" | "october" | "november" | "december"
                              | "jan" | "feb" | "mar" | "apr" | "jun" | "jul" | "aug" | "sep" | "oct" | "nov" | "dec";
                    
            // These nonterminals all wrap the same number terminal; NonTerminal.TryMatch wraps a
            // terminal match in a node with its own name, so the tree labels each number as day,
            // year, hour and so on.
            rDayNumber.Rule = number; 
            rMonthNumber.Rule = number;
            rYear.Rule = number;
            rHour.Rule = number;
            rMinute.Rule = number;
            rSecond.Rule = number;

            rAmPm.Rule = Key("am") | "pm";
            // A time with am/pm before or after it and an optional zone after; 10:20 pm (gmt)
            // takes the first branch.
            rTime.Rule =
                (rNumericTime + rAmPm + rTimeZoneExpr) |
                (rNumericTime + rAmPm) |
                (rNumericTime + rTimeZoneExpr) |
                rNumericTime |
                (rAmPm + rNumericTime) |
                (rAmPm + rNumericTime + rTimeZoneExpr);

            // Hours and minutes, with seconds optional.
            rNumericTime.Rule = (rHour + ":" + rMinute + ":" + rSecond) |
                                (rHour + ":" + rMinute);

            // A zone may be put in parentheses.
            rTimeZoneExpr.Rule = (Key("(") + rTimeZone + ")") |
                                 rTimeZone;

            // Only gmt, a signed number such as -0500, or eastern standard time are recognised as
            // zones.
            rTimeZone.Rule = rUtc | (plusMinus + number) | rLongTimeZone;
            rUtc.Rule = Key("gmt");
            rLongTimeZone.Rule = Key("eastern") + "standard" + "time";

            /* ********************************************************* */
            /* Quoted Headers grammar                                    */
            /* ********************************************************* */

            // Non-Term Variables - represents rules (defined below)
            var rQuotationHeader = new NonTerminal("quotationHeader");
            var rHeaderContent = new NonTerminal("headerContent");
            var rDontIgnoreContentHeader = new NonTerminal("dontIgnoreContentHeader");
            var rThrowawayWords = new NonTerminal("throwawayWords");
            var rIgnoreContent = new NonTerminal("ignoreContent");
            var rIgnoreContentHeader = new NonTerminal("ignoreContentHeader");
            
            // A separator line: header words between hyphen runs, as in -----Original
            // Message-----, the same words followed by a colon, or an attribution line.
            rQuotationHeader.Rule =
                (hyphens + rHeaderContent + hyphens) |
                (rHeaderContent + ":") |
                rDontIgnoreContentHeader;

            // Attribution lines that give a person and a date, such as On <date>, <person> wrote:,
            // or from: preceded by any run of plain words.
            rDontIgnoreContentHeader.Rule =
                (hyphens + "on" + rDatetime + rPerson + "wrote:") |
                (Key("on") + rDatetime + "," + rPerson + "wrote:") |
                (Key("in") + "a" + "message" + "dated" + rDatetime + "," + rPerson + "writes:") |
                (rPerson + "on" + rDatetime) |
                (rPerson + rDatetime) |
                (rThrowawayWords + "from:" + rPerson + rDatetime);

            // Since + binds tighter than |, each line is one alternative word sequence; keywords
            // match case-insensitively, so Original Message matches the first.
            rHeaderContent.Rule =
                Key("original") + "message" |
                Key("begin") + "forwarded" + "message" |
                Key("cc:") + "mail" + "forwarded" |
                Key("forward") + "header" |
                Key("forwarded") + "letter" |
                Key("forwarded") + "message" |
                Key("forwarded") + "message" + "follows" |
                Key("forwarded") + "with" + "changes" |
                Key("inline") + "attachment" + "follows" |
                Key("mensaje") + "original" |
                Key("note:") + "forwarded" + "message" + "attached" |
                Key("original") + "appointment" |
                Key("original") + "text" |
                Key("reply") + "separator" |
                Key("start") + "of" + "forwarded" + "message"; 
            
            /* ********************************************************* */
            /* Quoted-Ignored Headers grammar                            */
            /* ********************************************************* */

            rIgnoreContent.Rule =
                hyphens + rIgnoreContentHeader + hyphens;
                        
            // This content is only reached through rIgnoreContent, which wraps it in hyphen runs,
            // as in ---- Forwarded by <person> on <date> ----.
            rIgnoreContentHeader.Rule =
                Key("auto") + "forwarded" + "by" + rPerson |
                Key("forwarded") + "by" + rPerson + "on" + rDatetime |
                Key("forwarded") + "on" + rDatetime; 

            // One or more plain words, used only before from: in an attribution line.
            rThrowawayWords.Rule = MakePlusRule(basicText);

            /* ********************************************************* */
            /* Top Level rules                                           */
            /* ********************************************************* */

            PersonListParser = new Grammar {Root = rPersonList};
            // The sender field root is a nonterminal built only here: a person, optionally
            // followed by a datetime.
            SenderFieldParser = new Grammar {Root = new NonTerminal("senderField") {Rule = rPerson + (rDatetime | Empty)}};
            // A date with no time never matches, since every datetime branch except <no date>
            // needs a time.
            DateParser = new Grammar {Root = rDatetime};
            QuotationHeaderParser = new Grammar {Root = rQuotationHeader};
            // Ignore headers match only when hyphen runs surround the content on both sides.
            IgnoreHeaderParser = new Grammar { Root = rIgnoreContent};

            /* ********************************************************* */
            /* End of top-level rules                                    */
            /* ********************************************************* */  
        }
    }
}
