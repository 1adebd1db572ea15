/*
 * Maps a language code and a numeric token to a fixed UI string; code 1000 selects the German
 * table, and every other code selects the English one. Both tables cover the same tokens, 100 to
 * 110 and 200 to 203. Any other token yields an empty string rather than an error, so a missing
 * entry shows up as a blank label.
 */
using System;

namespace CDCS4B
{
    public static class Lang
    {
        /// <summary>
        /// Never returns null. Example: getString(1000, 102) returns "Beenden", getString(0, 102)
        /// returns "Quit", and getString(1000, 999) returns an empty string. To add a token, add a
        /// case to both switches, or the other language shows a blank.
        /// </summary>
        public static string getString(int lang, int token)
        {
            // This initial value is always overwritten, because both switches end in a default
            // case.
            string s = "";
            if (lang == 1000)
            {
                // german
                switch (token)
                {
                    case 100:
                        s = "Salesforce Anmeldung";
                        break;

                    case 101:
                        s = "CTI Data Connector - Skype for Business Link neu laden";
                        break;

                    case 102:
                        s = "Beenden";
                        break;

                    case 103:
                        s = "Salesforce Login wählen";
                        break;

                    // Tokens 100 and 104 give the same German text but different English texts.
                    case 104:
                        s = "Salesforce Anmeldung";
                        break;

                    case 105:
                        s = "Die Salesforce Anmeldung ist typischerweise Ihre E-Mail Adresse. Sie müssen kein Passwort angeben.";
                        break;

                    case 106:
                        s = "Ok";
                        break;

                    case 107:
                        s = "Abbrechen";
                        break;

                    case 108:
                        s = "Es wurde kein Anmeldename für Salesforce.com eingegeben";
                        break;

                    case 109:
                        s = "Support kontaktieren";
                        break;

                    case 110:
                        s = "Über Skype for Business Link"; 
                        break;

                    case 200:
                        s = "Skype for Business Link";
                        break;

                    case 201:
                        s = "CTI Data Connector - Skype for Business Link";
                        break;

                    case 202:
                        s = "Version";
                        break;

                    case 203:
                        s = "Copyright © 2000 - 2018";
                        break;

                    // An unknown token yields an empty string, so the caller gets a blank label,
                    // not an exception.
                    default:
                        s = "";
                        break;
                }
            }
            else
            {
                // international
                switch (token)
                {
                    case 100:
                        s = "Salesforce Login";
                        break;

                    case 101:
                        s = "Restart CTI Data Connector - Skype for Business Link";
                        break;

                    case 102:
                        s = "Quit";
                        break;

                    case 103:
                        s = "Select Salesforce Login";
                        break;

                    case 104:
                        s = "Salesforce login credentials";
                        break;

                    case 105:
                        s = "The Salesforce Login is typically your e-mail address. You do not have to specify a password.";
                        break;

                    case 106:
                        s = "Ok";
                        break;

                    case 107:
                        s = "Cancel";
                        break;

                    case 108:
                        s = "No Salesforce.com Username entered";
                        break;

                    case 109:
                        s = "Contact support";
                        break;

                    case 110:
                        s = "About Skype for Business Link"; 
                        break;

                    case 200:
                        s = "Skype for Business Link";
                        break;

                    case 201:
                        s = "CTI Data Connector - Skype for Business Link";
                        break;

                    case 202:
                        s = "Version";
                        break;

                    case 203:
                        s = "Copyright © 2000 - 2018";
                        break;

                    default:
                        s = "";
                        break;
                }
            }
            return s;
        }
    }
}
