/*
 * Maps each ErrorTypes value to a message in one of thirteen locale tables and picks the table
 * from AllaRoSettings.Localization. GetText turns that setting into a table key by trying an exact
 * match, then a two-letter prefix, then a list of regional suffixes. Lookup then reads the text,
 * falling back to English for a missing entry. A single instance is shared through Current, and
 * the whole table is built once when that instance is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElbeTor.AllaRo;

namespace ElbeTor.DalriTor.Localization
{
    class LocalizedErrors
    {
        /// <summary>
        /// Created on the first read of Current and reused afterwards, so Texts is built only once.
        /// </summary>
        private static LocalizedErrors _current;
        public static LocalizedErrors Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new LocalizedErrors();
                }
                return _current;
            }
        }

        /// <summary>
        /// Normalizes the locale, for example "pt_BR" to "pt-br". Lookup order is an exact match,
        /// then the two-letter prefix of a five-character locale, then for a two-letter locale the
        /// variants es, br, am and cn. For example, "zh" finds "zh-CN" and "pt" finds "pt-br".
        /// Anything else falls back to "en". A text missing in a locale is taken from "en", which
        /// holds every ErrorTypes value.
        /// </summary>
        public string GetText(ErrorTypes errorType)
        {
            string locale = AllaRoSettings.Localization.Replace("_","-").ToLower();
            if (this.Texts.Any(item => string.Equals(item.Key, locale, StringComparison.InvariantCultureIgnoreCase)))
            {
                // The matched key replaces locale so that Lookup gets the stored casing, because
                // the Texts indexer is case-sensitive. For example "zh-cn" becomes "zh-CN";
                // passing "zh-cn" on would throw KeyNotFoundException.
                locale = this.Texts.First(item => string.Equals(item.Key, locale, StringComparison.InvariantCultureIgnoreCase)).Key;
                return this.Lookup(locale, errorType);
            }
            // A five-character locale falls back to its language. For example "de-at" yields "de"
            // and "en-us" yields "en". "zh-tw" and "pt-pt" find no two-letter key, fail the
            // length-2 test below and end in English.
            if (locale.Length == 5)
            {
                string tmpLocale = locale.Substring(0, 2);
                // ContainsKey is enough here because tmpLocale is already lowercase and every
                // two-letter key in Texts is lowercase.
                if(this.Texts.ContainsKey(tmpLocale))
                {
                    return this.Lookup(tmpLocale, errorType);
                }
            }
            // Only a bare two-letter locale reaches this loop, and only when it had no exact
            // match. For example "es" becomes "es-es", "hy" becomes "hy-AM" and "pt" becomes
            // "pt-br". The suffixes are tried in list order and the first match wins. A new
            // regional table is reachable from a two-letter setting only if its suffix is added to
            // this list.
            if (locale.Length == 2)
            {
                foreach (string s in new string[] { "es", "br", "am", "cn" })
                {
                    string tmpLocale = string.Format("{0}-{1}", locale, s);
                    // The comparison is case-insensitive because "hy-am" and "zh-cn" are stored as
                    // "hy-AM" and "zh-CN".
                    if (this.Texts.Any(item => string.Equals(item.Key, tmpLocale, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        tmpLocale = this.Texts.First(item => string.Equals(item.Key, tmpLocale, StringComparison.InvariantCultureIgnoreCase)).Key;
                        return this.Lookup(tmpLocale, errorType);
                    }
                }
            }
            // Reached for any locale that no earlier step matched, for example "sv" or "nb-no".
            return this.Lookup("en", errorType);
        }

        /// <summary>
        /// A text missing in a locale falls back to the English one.
        /// </summary>
        private string Lookup(string locale, ErrorTypes errorType)
        {
            string text;
            // Texts[locale] requires an existing key, which every GetText path supplies. Each
            // non-English table here has six entries and lacks FailedToDeactivate, so that type
            // always comes back in English, for example under "de". A type absent from "en" as
            // well makes the second indexer throw KeyNotFoundException.
            return this.Texts[locale].TryGetValue(errorType, out text) ? text : this.Texts["en"][errorType];
        }

        /// <summary>
        /// The outer key is the locale and uses the default case-sensitive comparer, which is why
        /// GetText searches case-insensitively where keys may be mixed case. "en" has seven entries
        /// and every other table has six. "es-es", "pt-br", "hy-AM" and "zh-CN" are the keys
        /// reachable from a two-letter setting through the suffix list.
        /// </summary>
        public Dictionary<string, Dictionary<ErrorTypes, string>> Texts = new Dictionary<string, Dictionary<ErrorTypes,string>>()
        {
            {
                "en", new Dictionary<ErrorTypes,string>()
                {
            {
                ErrorTypes.ConnectionDoesNotExist, "Internet connection is required for registration."
            },
            {
                ErrorTypes.ErrorWhileCommunicatingServer, "Error occurred while communicating with the server. Please try again later."
            },
            {
                ErrorTypes.ErrorServerFailedToProcessRequest, "Registration server failed to process the request."
            },
            {
                ErrorTypes.ErrorCannotParseLicense, "License data cannot be parsed."
            },
            {
                ErrorTypes.ValidationError, "An error occurred during validation."
            },
            {
                ErrorTypes.AlreadyDeactivated, @"Already Deactivated"
            },
            {
                ErrorTypes.FailedToDeactivate, "Failed to deactivate the license."
            },
                }
            },
            {
                "de", new Dictionary<ErrorTypes,string>()
                {
            {
                ErrorTypes.ConnectionDoesNotExist, "Für die Registrierung ist eine Internetverbindung erforderlich."
            },
            {
                ErrorTypes.ErrorWhileCommunicatingServer, "Bei der Kommunikation mit dem Server ist ein Fehler aufgetreten. Bitte versuchen Sie es später erneut."
            },
            {
                ErrorTypes.ErrorServerFailedToProcessRequest, "Der Registrierungsserver konnte die Anfrage nicht verarbeiten."
            },
            {
                ErrorTypes.ErrorCannotParseLicense, "Lizenzdaten können nicht analysiert werden."
            },
            {
                ErrorTypes.ValidationError, "Fehler bei der Validierung."
            },
            {
                ErrorTypes.AlreadyDeactivated, @"Schon deaktiviert"
            },
                }
            },
            {
                "es-es", new Dictionary<ErrorTypes,string>()
                {
            {
                ErrorTypes.ConnectionDoesNotExist, "Es necesario estar conectado a Internet para realizar el registro."
            },
            {
                ErrorTypes.ErrorWhileCommunicatingServer, "Ha ocurrido un error al comunicarse con el servidor. Inténtalo de nuevo más tarde."
            },
            {
                ErrorTypes.ErrorServerFailedToProcessRequest, "El servidor de Registro no pudo procesar la solicitud."
            },
            {
                ErrorTypes.ErrorCannotParseLicense, "Los datos de la licencia no pudieron ser leídos."
            },
            {
                ErrorTypes.ValidationError, "Ha ocurrido un error durante la validación."
            },
            {
                ErrorTypes.AlreadyDeactivated, @"Ya desactivado"
            },
                }
            },
            {
                "fr", new Dictionary<ErrorTypes,string>()
                {
            {
                ErrorTypes.ConnectionDoesNotExist, @"L'enregistrement nécessite une connexion Internet."
            },
            {
                ErrorTypes.ErrorWhileCommunicatingServer, "Une erreur s'est produite lors de la communication avec le serveur. Veuillez réessayer ultérieurement."
            },
            {
                ErrorTypes.ErrorServerFailedToProcessRequest, "Le serveur d'enregistrement n'a pas pu traiter la demande."
            },
            {
                ErrorTypes.ErrorCannotParseLicense, "Impossible d'analyser les données de licence."
            },
            {
                ErrorTypes.ValidationError, "Une erreur s'est produite lors de la validation."
            },
            {
                ErrorTypes.AlreadyDeactivated, "Déconnecté"
            },
                }
            },
            {
                "it", new Dictionary<ErrorTypes,string>()
                {
            {
                ErrorTypes.ConnectionDoesNotExist, "Per la registrazione è richiesta una connessione a Internet."
            },
            {
                ErrorTypes.ErrorWhileCommunicatingServer, "Errore durante la comunicazione con il server. Riprova più tardi."
            },
            {
                ErrorTypes.ErrorServerFailedToProcessRequest, "La registrazione al server non ha potuto elaborare la richiesta."
            },
            {
                ErrorTypes.ErrorCannotParseLicense, "Non è possibile analizzare i dati di licenza."
            },
            {
                ErrorTypes.ValidationError, "Si è verificato un errore durante la convalida."
            },
            {
                ErrorTypes.AlreadyDeactivated, @"Già disattivato"
            },
                }
            },
            {
                "ja", new Dictionary<ErrorTypes,string>()
                {
            {
                ErrorTypes.ConnectionDoesNotExist, "登録するにはインターネット接続が必要です。"
            },
            {
                ErrorTypes.ErrorWhileCommunicatingServer, "サーバーとの通信中にエラーが発生しました。もう一度やり直してください。"
            },
            {
                ErrorTypes.ErrorServerFailedToProcessRequest, "登録サーバーは、登録の処理に失敗しました。"
            },
            {
                ErrorTypes.ErrorCannotParseLicense, "ライセンス データを解析できません。"
            },
            {
                ErrorTypes.ValidationError, "検証中にエラーが発生しました。"
            },
            {
                ErrorTypes.AlreadyDeactivated, "すでに無効化されている"
            },
                }
            },
            {
                "pl", new Dictionary<ErrorTypes,string>()
                {
            {
                ErrorTypes.ConnectionDoesNotExist, "Rejestracja wymaga połączenia internetowego."
            },
            {
                ErrorTypes.ErrorWhileCommunicatingServer, "Podczas komunikowania się z serwerem wystąpił błąd. Spróbuj ponownie później."
            },
            {
                ErrorTypes.ErrorServerFailedToProcessRequest, @"Serwer rejestracji nie może obrobić żądania."
            },
            {
                ErrorTypes.ErrorCannotParseLicense, "Nie mogę zanalizować dane licencyjne."
            },
            {
                ErrorTypes.ValidationError, "Podczas walidacji wystąpił błąd."
            },
            {
                ErrorTypes.AlreadyDeactivated, @"Już wyłączono"
            },
                }
            },
            {
                "pt-br", new Dictionary<ErrorTypes,string>()
                {
            {
                ErrorTypes.ConnectionDoesNotExist, "Uma conexão à Internet é necessária para registrar."
            },
            {
                ErrorTypes.ErrorWhileCommunicatingServer, "Ocorreu um erro ao comunicar-se com o servidor. Tente novamente mais tarde."
            },
            {
                ErrorTypes.ErrorServerFailedToProcessRequest, "Falha no servidor de registros ao processar a solicitação."
            },
            {
                ErrorTypes.ErrorCannotParseLicense, "Os dados da licença não podem ser analisados."
            },
            {
                ErrorTypes.ValidationError, "Ocorreu um erro durante a validação."
            },
            {
                ErrorTypes.AlreadyDeactivated, @"Already Deactivated"
            },
                }
            },
            {
                "ru", new Dictionary<ErrorTypes,string>()
                {
            {
                ErrorTypes.ConnectionDoesNotExist, "Для регистрации требуется подключение к Интернету."
            },
            {
                ErrorTypes.ErrorWhileCommunicatingServer, "Произошла ошибка при обращении к серверу. Пожалуйста, повторите попытку позже."
            },
            {
                ErrorTypes.ErrorServerFailedToProcessRequest, "Сервер регистрации не смог обработать ваш запрос."
            },
            {
                ErrorTypes.ErrorCannotParseLicense, "Не удалось обработать информацию о лицензии."
            },
            {
                ErrorTypes.ValidationError, "Произошла ошибка во время проверки."
            },
            {
                ErrorTypes.AlreadyDeactivated, @"Уже деактивировано"
            },
                }
            },
            {
                "hu", new Dictionary<ErrorTypes,string>()
                {
            {
                ErrorTypes.ConnectionDoesNotExist, "A regisztrációhoz internetkapcsolat szükséges."
            },
            {
                ErrorTypes.ErrorWhileCommunicatingServer, "A kiszolgálóval való kommunikáció során hiba történt. Próbáld újra később."
            },
            {
                ErrorTypes.ErrorServerFailedToProcessRequest, @"A regisztrációs szerver nem tudta feldolgozni a kérést."
            },
            {
                ErrorTypes.ErrorCannotParseLicense, "A licenc adatainak feldolgozása sikertelen."
            },
            {
                ErrorTypes.ValidationError, "A hitelesítés során hiba történt."
            },
            {
                ErrorTypes.AlreadyDeactivated, @"Már ki van kapcsolva"
            },
                }
            },
            {
                "hy-AM", new Dictionary<ErrorTypes,string>()
                {
            {
                ErrorTypes.ConnectionDoesNotExist, "Գրանցման համար պահանջվում է համացանցային կապակցում:"
            },
            {
                ErrorTypes.ErrorWhileCommunicatingServer, "Սխալ՝ սպասարկիչի հետ հաղորդակցվելիս: Կրկին փորձեք:"
            },
            {
                ErrorTypes.ErrorServerFailedToProcessRequest, "Գրանցման սպասարկիչը վթարվեց՝ ձեր հարցումը կատարելիս:"
            },
            {
                ErrorTypes.ErrorCannotParseLicense, "Արտոնագրի տվյալը անհասկանալի է:"
            },
            {
                ErrorTypes.ValidationError, "Սխալ՝ վավերացման ընթացքում:"
            },
            {
                ErrorTypes.AlreadyDeactivated, @"արդեն Անջատած"
            },
                }
            },
            {
                "zh-CN", new Dictionary<ErrorTypes,string>()
                {
            {
                ErrorTypes.ConnectionDoesNotExist, "注册需要联网。"
            },
            {
                ErrorTypes.ErrorWhileCommunicatingServer, "与服务器通信时发生错误。请稍后重试。"
            },
            {
                ErrorTypes.ErrorServerFailedToProcessRequest, "注册服务器无法处理请求。"
            },
            {
                ErrorTypes.ErrorCannotParseLicense, "无法解析许可证数据。"
            },
            {
                ErrorTypes.ValidationError, "验证时发生错误。"
            },
            {
                ErrorTypes.AlreadyDeactivated, @"已经停用"
            },
                }
            },
            {
                "uk", new Dictionary<ErrorTypes,string>()
                {
            {
                ErrorTypes.ConnectionDoesNotExist, "Для реєстрації потрібно підключення до Інтернету."
            },
            {
                ErrorTypes.ErrorWhileCommunicatingServer, "Сталася помилка при зверненні до сервера. Будь ласка, спробуйте ще раз пізніше."
            },
            {
                ErrorTypes.ErrorServerFailedToProcessRequest, "Сервер реєстрації не зміг обробити ваш запит."
            },
            {
                ErrorTypes.ErrorCannotParseLicense, "Не вдалося обробити інформацію про ліцензії."
            },
            {
                ErrorTypes.ValidationError, "Сталася помилка під час перевірки."
            },
            {
                ErrorTypes.AlreadyDeactivated, @"Уже деактивовано"
            },
                }
            },
        };
    }
}
