namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.GlobalCommunicationOverview.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションを指定して ResGen を
    // 実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.GlobalCommunicationOverview.Properties" +
                            ".Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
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
        ///   Configuration の類似ローカライズされた文字列を探します。
        /// </summary>
        public static string ConfigurationWindow_Title {
            get {
                return ResourceManager.GetString("ConfigurationWindow_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Clear the collected entries. の類似ローカライズされた文字列を探します。
        /// </summary>
        public static string GlobalCommunicationOverviewUserControl_ClearButtonToolTip {
            get {
                return ResourceManager.GetString("GlobalCommunicationOverviewUserControl_ClearButtonToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        /// Change the color in study mode. の類似ローカライズされた文字列を探します。
        /// </summary>
        public static string GlobalCommunicationOverviewUserControl_ColorToolTip {
            get {
                return ResourceManager.GetString("GlobalCommunicationOverviewUserControl_ColorToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Open the field bus configurations. の類似ローカライズされた文字列を探します。
        /// </summary>
        public static string GlobalCommunicationOverviewUserControl_ConfigButtonToolTip {
            get {
                return ResourceManager.GetString("GlobalCommunicationOverviewUserControl_ConfigButtonToolTip", resourceCulture);
            }
        }
    }
}
