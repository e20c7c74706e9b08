namespace Telmeria.Sysatia.Sync.WPF {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    public class Translations {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Translations() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Telmeria.Sysatia.Sync.WPF.Translations", typeof(Translations).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à À propos.
        /// </summary>
        public static string ABOUT {
            get {
                return ResourceManager.GetString("ABOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à sysaTia utilise les composants suivants :.
        /// </summary>
        public static string ABOUT_COPYRIGHT {
            get {
                return ResourceManager.GetString("ABOUT_COPYRIGHT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un compte existe déjà pour cette adresse e-mail..
        /// </summary>
        public static string ACCOUNT_ALREADY_EXISTS {
            get {
                return ResourceManager.GetString("ACCOUNT_ALREADY_EXISTS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur inattendue a empêché la création du compte. Elle a été signalée à nos équipes..
        /// </summary>
        public static string ACCOUNT_CREATION_ERROR_BUGREPORTED {
            get {
                return ResourceManager.GetString("ACCOUNT_CREATION_ERROR_BUGREPORTED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible de créer le compte : {0}.
        /// </summary>
        public static string ACCOUNT_CREATION_ERROR_MSG {
            get {
                return ResourceManager.GetString("ACCOUNT_CREATION_ERROR_MSG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Votre compte n'est pas encore activé. Cliquez ici pour recevoir à nouveau le mail d'activation..
        /// </summary>
        public static string ACCOUNT_NOT_ACTIVATED {
            get {
                return ResourceManager.GetString("ACCOUNT_NOT_ACTIVATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} utilisés sur {1}.
        /// </summary>
        public static string ACCOUNT_QUOTA_LIMITED {
            get {
                return ResourceManager.GetString("ACCOUNT_QUOTA_LIMITED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} utilisés (espace illimité).
        /// </summary>
        public static string ACCOUNT_QUOTA_UNLIMITED {
            get {
                return ResourceManager.GetString("ACCOUNT_QUOTA_UNLIMITED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Se connecter.
        /// </summary>
        public static string ACTION_CONNECT {
            get {
                return ResourceManager.GetString("ACTION_CONNECT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Se déconnecter.
        /// </summary>
        public static string ACTION_DISCONNECT {
            get {
                return ResourceManager.GetString("ACTION_DISCONNECT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Voulez-vous vraiment quitter sysaTia ? La synchronisation sera arrêtée..
        /// </summary>
        public static string ACTION_QUIT {
            get {
                return ResourceManager.GetString("ACTION_QUIT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reprendre la synchronisation.
        /// </summary>
        public static string ACTION_RESUME_SYNC {
            get {
                return ResourceManager.GetString("ACTION_RESUME_SYNC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Voulez-vous vraiment arrêter la configuration ?.
        /// </summary>
        public static string ACTION_STOP_CONF {
            get {
                return ResourceManager.GetString("ACTION_STOP_CONF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Suspendre la synchronisation.
        /// </summary>
        public static string ACTION_STOP_SYNC {
            get {
                return ResourceManager.GetString("ACTION_STOP_SYNC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le mail d'activation vous a été renvoyé..
        /// </summary>
        public static string ACTIVATION_MAIL_RESENT {
            get {
                return ResourceManager.GetString("ACTIVATION_MAIL_RESENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier {0} est déjà publié..
        /// </summary>
        public static string ALREADY_PUBLISHED {
            get {
                return ResourceManager.GetString("ALREADY_PUBLISHED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à sysaTia.
        /// </summary>
        public static string APP_NAME {
            get {
                return ResourceManager.GetString("APP_NAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Retour.
        /// </summary>
        public static string BACK {
            get {
                return ResourceManager.GetString("BACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à sysaTia - déconnecté.
        /// </summary>
        public static string BALLOON_DISCONNECTED {
            get {
                return ResourceManager.GetString("BALLOON_DISCONNECTED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à sysaTia - synchronisation arrêtée.
        /// </summary>
        public static string BALLOON_SYNC_STOP {
            get {
                return ResourceManager.GetString("BALLOON_SYNC_STOP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choisissez le dossier à synchroniser.
        /// </summary>
        public static string BROWSER_TITLE {
            get {
                return ResourceManager.GetString("BROWSER_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Quitter.
        /// </summary>
        public static string BTN_QUIT {
            get {
                return ResourceManager.GetString("BTN_QUIT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier {0} existe déjà avec une autre casse..
        /// </summary>
        public static string CASE_CONFLICT_ERROR {
            get {
                return ResourceManager.GetString("CASE_CONFLICT_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fermer et ignorer.
        /// </summary>
        public static string CLOSE_AND_IGNORE {
            get {
                return ResourceManager.GetString("CLOSE_AND_IGNORE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Conflit détecté.
        /// </summary>
        public static string CONFLICT_DETECTED {
            get {
                return ResourceManager.GetString("CONFLICT_DETECTED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier {0} a été modifié à la fois sur cet ordinateur et en ligne..
        /// </summary>
        public static string CONFLICT_DETECTED_DETAIL {
            get {
                return ResourceManager.GetString("CONFLICT_DETECTED_DETAIL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible de se connecter. Vérifiez votre connexion internet..
        /// </summary>
        public static string CONNECTION_ERROR {
            get {
                return ResourceManager.GetString("CONNECTION_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Échec de la connexion : {0}.
        /// </summary>
        public static string CONNECTION_ERROR_MSG {
            get {
                return ResourceManager.GetString("CONNECTION_ERROR_MSG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier introuvable.
        /// </summary>
        public static string DIRECTORY_NOT_FOUND {
            get {
                return ResourceManager.GetString("DIRECTORY_NOT_FOUND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Espace disque insuffisant : il faut {0} de plus pour {1}..
        /// </summary>
        public static string DISK_SPACE_NEEDED {
            get {
                return ResourceManager.GetString("DISK_SPACE_NEEDED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Conditions générales d'utilisation.
        /// </summary>
        public static string EULA_WINDOW_TITLE {
            get {
                return ResourceManager.GetString("EULA_WINDOW_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier {0} n'a pas été synchronisé : {1}.
        /// </summary>
        public static string FILE_SKIPPED {
            get {
                return ResourceManager.GetString("FILE_SKIPPED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Obtenir plus d'espace.
        /// </summary>
        public static string GET_MORE_SPACE {
            get {
                return ResourceManager.GetString("GET_MORE_SPACE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un message important de sysaTia vous attend..
        /// </summary>
        public static string GREETING_CRITICAL {
            get {
                return ResourceManager.GetString("GREETING_CRITICAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une nouvelle version de sysaTia est disponible : cliquez ici pour la télécharger..
        /// </summary>
        public static string GREETING_UPDATE {
            get {
                return ResourceManager.GetString("GREETING_UPDATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un hub ne peut pas être placé dans un autre hub, ni en contenir un : {0}.
        /// </summary>
        public static string HUB_NESTED_ERROR_MSG {
            get {
                return ResourceManager.GetString("HUB_NESTED_ERROR_MSG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le nom du fichier {0} contient des caractères interdits..
        /// </summary>
        public static string ILLEGAL_NAME_ERROR {
            get {
                return ResourceManager.GetString("ILLEGAL_NAME_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L'indexation du dossier {0} a échoué : {1}.
        /// </summary>
        public static string INDEX_WHOLE_FAILED {
            get {
                return ResourceManager.GetString("INDEX_WHOLE_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Adresse e-mail invalide.
        /// </summary>
        public static string INVALID_EMAIL {
            get {
                return ResourceManager.GetString("INVALID_EMAIL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chargement....
        /// </summary>
        public static string LOADING {
            get {
                return ResourceManager.GetString("LOADING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier {0} n'est pas publié..
        /// </summary>
        public static string NOT_PUBLISHED {
            get {
                return ResourceManager.GetString("NOT_PUBLISHED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible d'envoyer le mail de récupération. Vérifiez l'adresse e-mail..
        /// </summary>
        public static string PASSWORD_SEND_FAILURE {
            get {
                return ResourceManager.GetString("PASSWORD_SEND_FAILURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un mail pour retrouver votre mot de passe vous a été envoyé..
        /// </summary>
        public static string PASSWORD_SEND_SUCCESS {
            get {
                return ResourceManager.GetString("PASSWORD_SEND_SUCCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier {0} a été publié..
        /// </summary>
        public static string PUBLISHED {
            get {
                return ResourceManager.GetString("PUBLISHED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur lors de la publication du fichier {0}..
        /// </summary>
        public static string PUBLISH_ERROR {
            get {
                return ResourceManager.GetString("PUBLISH_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Votre espace de stockage est plein..
        /// </summary>
        public static string QUOTA_EXCEEDED {
            get {
                return ResourceManager.GetString("QUOTA_EXCEEDED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Espace utilisé : inconnu.
        /// </summary>
        public static string QUOTA_UNKNOWN {
            get {
                return ResourceManager.GetString("QUOTA_UNKNOWN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Espace illimité.
        /// </summary>
        public static string QUOTA_UNLIMITED {
            get {
                return ResourceManager.GetString("QUOTA_UNLIMITED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} utilisés sur {1}.
        /// </summary>
        public static string QUOTA_USED {
            get {
                return ResourceManager.GetString("QUOTA_USED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Voulez-vous rétablir les options par défaut ?.
        /// </summary>
        public static string REINIT_OPTIONS {
            get {
                return ResourceManager.GetString("REINIT_OPTIONS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible d'enregistrer vos paramètres : {0}.
        /// </summary>
        public static string SAVING_ERROR {
            get {
                return ResourceManager.GetString("SAVING_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Préférences.
        /// </summary>
        public static string SETTINGS {
            get {
                return ResourceManager.GetString("SETTINGS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à État de la synchronisation.
        /// </summary>
        public static string SYNCHRONIZATION_STATUS {
            get {
                return ResourceManager.GetString("SYNCHRONIZATION_STATUS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchroniser maintenant.
        /// </summary>
        public static string SYNCHRONIZE_NOW {
            get {
                return ResourceManager.GetString("SYNCHRONIZE_NOW", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à http://sysatia.com/cgu.
        /// </summary>
        public static string TERMS_AND_CONDITIONS_URL {
            get {
                return ResourceManager.GetString("TERMS_AND_CONDITIONS_URL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le nom du fichier {0} est trop long..
        /// </summary>
        public static string TOO_LONG_NAME_ERROR {
            get {
                return ResourceManager.GetString("TOO_LONG_NAME_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur inconnue est survenue..
        /// </summary>
        public static string UNKNOWN_ERROR {
            get {
                return ResourceManager.GetString("UNKNOWN_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le fichier {0} n'est plus publié..
        /// </summary>
        public static string UNPUBLISHED {
            get {
                return ResourceManager.GetString("UNPUBLISHED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le nom du fichier {0} n'est pas accepté sur cet ordinateur..
        /// </summary>
        public static string UNSOLVED_NAME_ERROR {
            get {
                return ResourceManager.GetString("UNSOLVED_NAME_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ouvrir sysaTia en ligne.
        /// </summary>
        public static string WEBAPP_LINK {
            get {
                return ResourceManager.GetString("WEBAPP_LINK", resourceCulture);
            }
        }
    }
}
