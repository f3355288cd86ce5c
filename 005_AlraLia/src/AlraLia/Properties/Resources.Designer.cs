namespace AlraLia.Properties {
    /// <summary>
    ///   Lớp tài nguyên mạnh kiểu dùng để tra cứu chuỗi đã bản địa hóa, v.v...
    /// </summary>
    // Class này được tạo tự động bởi lớp StronglyTypedResourceBuilder
    // bằng cách sử dụng một công cụ như ResGen hay Visual Studio.
    // Để thêm hoặc loại bỏ một thành viên, hãy chỉnh sửa tệp .ResX rồi chạy lại ResGen
    // với tùy chọn /str hoặc xây dựng lại dự án VS của bạn.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Trả về thể hiện ResourceManager được cache bởi một lớp này.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AlraLia.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Ghi đè thuộc tính CurrentCulture của luồng hiện tại cho tất cả
        ///   thao tác tra cứu tài nguyên bằng cách sử dụng lớp Resource đã gõ mạnh này.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự AppName.
        /// </summary>
        internal static string AppName {
            get {
                return ResourceManager.GetString("AppName", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap doc {
            get {
                object obj = ResourceManager.GetObject("doc", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static byte[] dummy {
            get {
                object obj = ResourceManager.GetObject("dummy", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static global::System.Drawing.Bitmap file {
            get {
                object obj = ResourceManager.GetObject("file", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Icon Icon {
            get {
                object obj = ResourceManager.GetObject("Icon", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự InvalidSecuWarning.
        /// </summary>
        internal static string InvalidSecuWarning {
            get {
                return ResourceManager.GetString("InvalidSecuWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tra cứu một chuỗi được bản địa hóa tương tự Chứng thư số này đã hết hạn.
        /// </summary>
        internal static string msgExpired {
            get {
                return ResourceManager.GetString("msgExpired", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap pdf {
            get {
                object obj = ResourceManager.GetObject("pdf", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap quochuy {
            get {
                object obj = ResourceManager.GetObject("quochuy", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap daldaza {
            get {
                object obj = ResourceManager.GetObject("daldaza", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap xsl {
            get {
                object obj = ResourceManager.GetObject("xsl", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
