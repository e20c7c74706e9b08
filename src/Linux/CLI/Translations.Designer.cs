namespace Telmeria.Sysatia.Sync.Linux.CLI {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Translations {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Translations() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Telmeria.Sysatia.Sync.Linux.CLI.Translations", typeof(Translations).Assembly);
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
        ///   Recherche une chaîne localisée semblable à Impossible de supprimer cette sauvegarde. Vous devez spécifier si vous voulez garder ou non les fichiers supprimés pour cette sauvegarde..
        /// </summary>
        public static string BACKUP_DELETE_OPT_CONFLICT {
            get {
                return ResourceManager.GetString("BACKUP_DELETE_OPT_CONFLICT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprimer la sauvegarde &apos;{0}&apos; ? [y/n].
        /// </summary>
        public static string BACKUP_DELETE_PROMPT {
            get {
                return ResourceManager.GetString("BACKUP_DELETE_PROMPT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Date de dernière sauvegarde.
        /// </summary>
        public static string BACKUP_LAST_BACKUP {
            get {
                return ResourceManager.GetString("BACKUP_LAST_BACKUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chemin local.
        /// </summary>
        public static string BACKUP_LOCAL_PATH {
            get {
                return ResourceManager.GetString("BACKUP_LOCAL_PATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sauvegarde.
        /// </summary>
        public static string BACKUP_NAME {
            get {
                return ResourceManager.GetString("BACKUP_NAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le nom de la sauvegarde ne peut être vide.
        /// </summary>
        public static string BACKUP_NAME_EMPTY {
            get {
                return ResourceManager.GetString("BACKUP_NAME_EMPTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sauvegarde &apos;{0}&apos; non trouvée.
        /// </summary>
        public static string BACKUP_NOT_FOUND {
            get {
                return ResourceManager.GetString("BACKUP_NOT_FOUND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Propriétaire.
        /// </summary>
        public static string BACKUP_OWNED {
            get {
                return ResourceManager.GetString("BACKUP_OWNED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Taille totale.
        /// </summary>
        public static string BACKUP_SIZE {
            get {
                return ResourceManager.GetString("BACKUP_SIZE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à sysatia-daemon ne fonctionne pas. Veuillez démarrer le service avec la commande: sysatia start.
        /// </summary>
        public static string CLI_DAEMON_NOT_FOUND {
            get {
                return ResourceManager.GetString("CLI_DAEMON_NOT_FOUND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à sysaTia synchronization tool.
        /// </summary>
        public static string CLI_FOOTER {
            get {
                return ResourceManager.GetString("CLI_FOOTER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à sysaTia {0}.
        /// </summary>
        public static string CLI_HEADER {
            get {
                return ResourceManager.GetString("CLI_HEADER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ne pas fournir le mot de passe via la ligne de commande.
        /// </summary>
        public static string CLI_PASSWORD_MISSING {
            get {
                return ResourceManager.GetString("CLI_PASSWORD_MISSING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vous devez spécifier l&apos;option --yes.
        /// </summary>
        public static string CLI_PUBLISH_ERROR {
            get {
                return ResourceManager.GetString("CLI_PUBLISH_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vous devez spécifier l&apos;option --none ou un chemin valide.
        /// </summary>
        public static string CLI_SYNCDIR_ERROR {
            get {
                return ResourceManager.GetString("CLI_SYNCDIR_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Opération annulée.
        /// </summary>
        public static string OPERATION_ABORTED {
            get {
                return ResourceManager.GetString("OPERATION_ABORTED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Attaché.
        /// </summary>
        public static string OPT_BACKUP_ATTACH_DESC {
            get {
                return ResourceManager.GetString("OPT_BACKUP_ATTACH_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom de la sauvegarde (default=nom du répertoire).
        /// </summary>
        public static string OPT_BACKUP_ATTACH_NAME {
            get {
                return ResourceManager.GetString("OPT_BACKUP_ATTACH_NAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier local (default=dossier courant).
        /// </summary>
        public static string OPT_BACKUP_ATTACH_PATH {
            get {
                return ResourceManager.GetString("OPT_BACKUP_ATTACH_PATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Active ou désactive les sauvegardes.
        /// </summary>
        public static string OPT_BACKUP_CONFIG_DESC {
            get {
                return ResourceManager.GetString("OPT_BACKUP_CONFIG_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à 1 pour conserver les fichiers supprimés, 0 pour les supprimer, default=0.
        /// </summary>
        public static string OPT_BACKUP_CONFIG_KEEP_DELETED {
            get {
                return ResourceManager.GetString("OPT_BACKUP_CONFIG_KEEP_DELETED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier local (default=dossier courant).
        /// </summary>
        public static string OPT_BACKUP_CONFIG_PATH {
            get {
                return ResourceManager.GetString("OPT_BACKUP_CONFIG_PATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom de la sauvegarde.
        /// </summary>
        public static string OPT_BACKUP_CONFIG_PATH_OR_NAME {
            get {
                return ResourceManager.GetString("OPT_BACKUP_CONFIG_PATH_OR_NAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Crée une sauvegarde.
        /// </summary>
        public static string OPT_BACKUP_CREATE_DESC {
            get {
                return ResourceManager.GetString("OPT_BACKUP_CREATE_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Est-ce que les fichiers supprimé doivent apparaître comme supprimés dans les sauvegardes futures?.
        /// </summary>
        public static string OPT_BACKUP_CREATE_DROP_DELETED {
            get {
                return ResourceManager.GetString("OPT_BACKUP_CREATE_DROP_DELETED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fréquence des sauvegardes (default=monthly).
        /// </summary>
        public static string OPT_BACKUP_CREATE_FREQUENCY {
            get {
                return ResourceManager.GetString("OPT_BACKUP_CREATE_FREQUENCY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Doivent-être conservé des copies des fichiers supprimés.
        /// </summary>
        public static string OPT_BACKUP_CREATE_KEEP_DELETED {
            get {
                return ResourceManager.GetString("OPT_BACKUP_CREATE_KEEP_DELETED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nombre de versions conservées (default=0).
        /// </summary>
        public static string OPT_BACKUP_CREATE_KEPT_VERSIONS {
            get {
                return ResourceManager.GetString("OPT_BACKUP_CREATE_KEPT_VERSIONS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom de la sauvegarde (default=nom du répertoire).
        /// </summary>
        public static string OPT_BACKUP_CREATE_NAME {
            get {
                return ResourceManager.GetString("OPT_BACKUP_CREATE_NAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier local (default=dossier courant).
        /// </summary>
        public static string OPT_BACKUP_CREATE_PATH {
            get {
                return ResourceManager.GetString("OPT_BACKUP_CREATE_PATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprime une sauvegarde.
        /// </summary>
        public static string OPT_BACKUP_DELETE_DESC {
            get {
                return ResourceManager.GetString("OPT_BACKUP_DELETE_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ne pas demander confirmation.
        /// </summary>
        public static string OPT_BACKUP_DELETE_FORCE {
            get {
                return ResourceManager.GetString("OPT_BACKUP_DELETE_FORCE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier local ou nom de sauvegarde (default=dossier courant).
        /// </summary>
        public static string OPT_BACKUP_DELETE_PATH {
            get {
                return ResourceManager.GetString("OPT_BACKUP_DELETE_PATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier local ou nom de sauvegarde.
        /// </summary>
        public static string OPT_BACKUP_DOWNLOAD_BPATH {
            get {
                return ResourceManager.GetString("OPT_BACKUP_DOWNLOAD_BPATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Télécharge une sauvegarde.
        /// </summary>
        public static string OPT_BACKUP_DOWNLOAD_DESC {
            get {
                return ResourceManager.GetString("OPT_BACKUP_DOWNLOAD_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier de destination.
        /// </summary>
        public static string OPT_BACKUP_DOWNLOAD_TPATH {
            get {
                return ResourceManager.GetString("OPT_BACKUP_DOWNLOAD_TPATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Affiche les informations d&apos;une sauvegarde.
        /// </summary>
        public static string OPT_BACKUP_INFO_DESC {
            get {
                return ResourceManager.GetString("OPT_BACKUP_INFO_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Met à jour une sauvegarde.
        /// </summary>
        public static string OPT_BACKUP_UPDATE_DESC {
            get {
                return ResourceManager.GetString("OPT_BACKUP_UPDATE_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier local ou nom de sauvegarde (default=dossier courant).
        /// </summary>
        public static string OPT_BACKUP_UPDATE_PATH {
            get {
                return ResourceManager.GetString("OPT_BACKUP_UPDATE_PATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Lance le démon sysaTia.
        /// </summary>
        public static string OPT_CONFIG_DESC {
            get {
                return ResourceManager.GetString("OPT_CONFIG_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à name.
        /// </summary>
        public static string OPT_CONFIG_NAME {
            get {
                return ResourceManager.GetString("OPT_CONFIG_NAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à value.
        /// </summary>
        public static string OPT_CONFIG_VALUE {
            get {
                return ResourceManager.GetString("OPT_CONFIG_VALUE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Exclut un dossier de la synchronisation (chemin relatif).
        /// </summary>
        public static string OPT_EXCLUDE_ADD_DESC {
            get {
                return ResourceManager.GetString("OPT_EXCLUDE_ADD_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier local à exclure, peut être un sous-dossier par exemple.
        /// </summary>
        public static string OPT_EXCLUDE_ADD_PATH {
            get {
                return ResourceManager.GetString("OPT_EXCLUDE_ADD_PATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprime toutes les exclusions.
        /// </summary>
        public static string OPT_EXCLUDE_CLEAR_DESC {
            get {
                return ResourceManager.GetString("OPT_EXCLUDE_CLEAR_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Liste des dossiers exclus.
        /// </summary>
        public static string OPT_EXCLUDE_LIST_DESC {
            get {
                return ResourceManager.GetString("OPT_EXCLUDE_LIST_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ré-inclut un dossier précédemment exclu (chemin relatif).
        /// </summary>
        public static string OPT_EXCLUDE_REMOVE_DESC {
            get {
                return ResourceManager.GetString("OPT_EXCLUDE_REMOVE_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier local précédemment exclu (chemin relatif).
        /// </summary>
        public static string OPT_EXCLUDE_REMOVE_PATH {
            get {
                return ResourceManager.GetString("OPT_EXCLUDE_REMOVE_PATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connecte un compte.
        /// </summary>
        public static string OPT_LOGIN_DESC {
            get {
                return ResourceManager.GetString("OPT_LOGIN_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier à synchroniser, &quot;none&quot; pour désactiver la synchronisation (default=répertoire par défaut).
        /// </summary>
        public static string OPT_LOGIN_DIR {
            get {
                return ResourceManager.GetString("OPT_LOGIN_DIR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Adresse e-mail du compte à connecter.
        /// </summary>
        public static string OPT_LOGIN_EMAIL {
            get {
                return ResourceManager.GetString("OPT_LOGIN_EMAIL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Comma-separated list of  paths to exclude.
        /// </summary>
        public static string OPT_LOGIN_EXCLUDE {
            get {
                return ResourceManager.GetString("OPT_LOGIN_EXCLUDE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mot de passe du compte à connecter.
        /// </summary>
        public static string OPT_LOGIN_PASS {
            get {
                return ResourceManager.GetString("OPT_LOGIN_PASS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Déconnecte le compte connecté.
        /// </summary>
        public static string OPT_LOGOUT_DESC {
            get {
                return ResourceManager.GetString("OPT_LOGOUT_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Active le mode debug de la bibliothèque core.
        /// </summary>
        public static string OPT_MAINLOOP_DEBUG {
            get {
                return ResourceManager.GetString("OPT_MAINLOOP_DEBUG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Lance la boucle principale du démon.
        /// </summary>
        public static string OPT_MAINLOOP_DESC {
            get {
                return ResourceManager.GetString("OPT_MAINLOOP_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Affichage des informations de débogage.
        /// </summary>
        public static string OPT_MAINLOOP_VERBOSE {
            get {
                return ResourceManager.GetString("OPT_MAINLOOP_VERBOSE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Durée de la publication en jours (default= indéfini).
        /// </summary>
        public static string OPT_PUBLISH_DAYS {
            get {
                return ResourceManager.GetString("OPT_PUBLISH_DAYS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Commence une nouvelle publication.
        /// </summary>
        public static string OPT_PUBLISH_DESC {
            get {
                return ResourceManager.GetString("OPT_PUBLISH_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chemin local du fichier à publier.
        /// </summary>
        public static string OPT_PUBLISH_PATH {
            get {
                return ResourceManager.GetString("OPT_PUBLISH_PATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Informations sur les fichiers publiés.
        /// </summary>
        public static string OPT_PUBLISHLIST_DESC {
            get {
                return ResourceManager.GetString("OPT_PUBLISHLIST_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Définit les paramètres du serveur mandataire Internet.
        /// </summary>
        public static string OPT_SETPROXY_DESC {
            get {
                return ResourceManager.GetString("OPT_SETPROXY_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Hôte du serveur mandataire.
        /// </summary>
        public static string OPT_SETPROXY_HOST {
            get {
                return ResourceManager.GetString("OPT_SETPROXY_HOST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mot de passe du serveur mandataire (off, laissez vide pour les serveurs non authentifiés).
        /// </summary>
        public static string OPT_SETPROXY_PASSWORD {
            get {
                return ResourceManager.GetString("OPT_SETPROXY_PASSWORD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Port du serveur mandataire.
        /// </summary>
        public static string OPT_SETPROXY_PORT {
            get {
                return ResourceManager.GetString("OPT_SETPROXY_PORT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom d&apos;utilisateur du serveur mandataire (off, laissez vide pour les serveurs non authentifiés).
        /// </summary>
        public static string OPT_SETPROXY_USERNAME {
            get {
                return ResourceManager.GetString("OPT_SETPROXY_USERNAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Démarre le démon.
        /// </summary>
        public static string OPT_START_DESC {
            get {
                return ResourceManager.GetString("OPT_START_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Affiche le statut du démon.
        /// </summary>
        public static string OPT_STATUS_DESC {
            get {
                return ResourceManager.GetString("OPT_STATUS_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stoppe le démon.
        /// </summary>
        public static string OPT_STOP_DESC {
            get {
                return ResourceManager.GetString("OPT_STOP_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Change le dossier synchronisé avec sysaTia.
        /// </summary>
        public static string OPT_SYNCDIR_DESC {
            get {
                return ResourceManager.GetString("OPT_SYNCDIR_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à même option que «unset» en termes d&apos;effet.
        /// </summary>
        public static string OPT_SYNCDIR_NONE {
            get {
                return ResourceManager.GetString("OPT_SYNCDIR_NONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Path of the new directory, &quot;none&quot; or &quot;unset&quot; to disable synchronization.
        /// </summary>
        public static string OPT_SYNCDIR_PATH {
            get {
                return ResourceManager.GetString("OPT_SYNCDIR_PATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Force une synchronisation.
        /// </summary>
        public static string OPT_SYNCNOW_DESC {
            get {
                return ResourceManager.GetString("OPT_SYNCNOW_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Arrête la publication d&apos;un fichier.
        /// </summary>
        public static string OPT_UNPUBLISH_DESC {
            get {
                return ResourceManager.GetString("OPT_UNPUBLISH_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chemin du fichier publié.
        /// </summary>
        public static string OPT_UNPUBLISH_PATH {
            get {
                return ResourceManager.GetString("OPT_UNPUBLISH_PATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Retire les paramètres du serveur mandataire.
        /// </summary>
        public static string OPT_UNSETPROXY_DESC {
            get {
                return ResourceManager.GetString("OPT_UNSETPROXY_DESC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à fin le.
        /// </summary>
        public static string PUBLIST_ENDDATE {
            get {
                return ResourceManager.GetString("PUBLIST_ENDDATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pas de fichier publié..
        /// </summary>
        public static string PUBLIST_NOPUB {
            get {
                return ResourceManager.GetString("PUBLIST_NOPUB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chemin.
        /// </summary>
        public static string PUBLIST_PATH {
            get {
                return ResourceManager.GetString("PUBLIST_PATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à URL.
        /// </summary>
        public static string PUBLIST_URL {
            get {
                return ResourceManager.GetString("PUBLIST_URL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Compte.
        /// </summary>
        public static string STATUS_ACCOUNT {
            get {
                return ResourceManager.GetString("STATUS_ACCOUNT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Kept events.
        /// </summary>
        public static string STATUS_EVENTS {
            get {
                return ResourceManager.GetString("STATUS_EVENTS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à source -→ destination.
        /// </summary>
        public static string STATUS_OP_SRCDEST {
            get {
                return ResourceManager.GetString("STATUS_OP_SRCDEST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à source only.
        /// </summary>
        public static string STATUS_OP_SRCONLY {
            get {
                return ResourceManager.GetString("STATUS_OP_SRCONLY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à File du synchroniseur.
        /// </summary>
        public static string STATUS_QUEUE {
            get {
                return ResourceManager.GetString("STATUS_QUEUE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Opérations en-cours.
        /// </summary>
        public static string STATUS_RUNNINGOPS {
            get {
                return ResourceManager.GetString("STATUS_RUNNINGOPS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vitesse de transfert.
        /// </summary>
        public static string STATUS_SPEED {
            get {
                return ResourceManager.GetString("STATUS_SPEED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Etat du démon.
        /// </summary>
        public static string STATUS_STATE {
            get {
                return ResourceManager.GetString("STATUS_STATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier synchronisé.
        /// </summary>
        public static string STATUS_SYNCDIR {
            get {
                return ResourceManager.GetString("STATUS_SYNCDIR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Utilisation du disque.
        /// </summary>
        public static string STATUS_USAGE {
            get {
                return ResourceManager.GetString("STATUS_USAGE", resourceCulture);
            }
        }
    }
}
