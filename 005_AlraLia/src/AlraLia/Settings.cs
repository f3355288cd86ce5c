using System.Windows.Forms;
using LibINI;

namespace AlraLia
{
	/// <summary>
	/// Thiết lập của phần mềm, lưu trong file cấu hình
	/// </summary>
	internal static class Settings
	{
		
		/// <summary>
		/// Tên file cấu hình
		/// </summary>
		private const string FileName					    = "settings.ini";
		
		/// <summary>
		/// Giá trị mặc định cho tùy chọn chỉ dùng chứng thư số hợp lệ
		/// </summary>
        private const bool DEF_VALID_CERT_ONLY              = false;
        
        /// <summary>
        /// Giá trị mặc định cho tùy chọn chỉ dùng chứng thư số trên máy client
        /// </summary>
        private const bool DEF_LOCAL_CERT_ONLY              = false;
        
        /// <summary>
        /// Giá trị mặc định phương thức xác thực chứng thư số
        /// </summary>
        private const LibESign.Certificates.VerificationType DEF_VERIFYTYPE = LibESign.Certificates.VerificationType.OCSP;
        
        /// <summary>
        /// Giá trị mặc định cho tùy chọn chèn dấu thời gian
        /// </summary>
       	private const bool DEF_USETIMESTAMP                 = true;
       	
       	/// <summary>
       	/// Giá trị mặc định thuật toán băm chữ ký số sử dụng trên dấu thời gian
       	/// </summary>
        private const LibESign.HashAlgorithm DEF_TSHA       = LibESign.HashAlgorithm.SHA1;
        
        /// <summary>
        /// Địa chỉ mặc định của máy cấp dấu thời gian
        /// </summary>
        private const string DEF_STASERVER                  = "http://ca.gov.vn/tsa";
        
       	/// <summary>
       	/// Dịnh nghĩa giá trị mặc định  việc chuyển đổi 
       	/// từ định dạng .doc / .docx sang .pdf
       	/// </summary>
       	private const bool DEF_CONVDOCX                     = true;
		
		/// <summary>
		/// Đối tượng tạo giao diện lập trình cho file cấu hình phần mềm
		/// </summary>
		private static INIConfig _conf;

       	/// <summary>
       	/// Khởi tạo class, tải thiết lập từ file cấu hình
       	/// </summary>
        static Settings()
        {
            // Reload always leaves _conf non-null, so properties that index _conf directly
            // (CertIssuer, TSAServer, TSAUser, TSAPassword) rely on this constructor having run.
            Reload();
        }

		/// <summary> Trả về đối tượng giao tiếp với File cấu hình phần mềm </summary>
		public static IConfigEntry Config {
			get {
                // This is a fallback with the same empty-config default as Reload. Unlike Reload,
                // a failed load here is swallowed without logging.
                if (_conf == null)
                {
                    try { _conf = INIConfig.Load(ConfPath()); }
                    catch { }
                    if (_conf == null) { _conf = new INIConfig(); }
                }
				return _conf;
			}
		}

        /// <summary>
        /// Lấy/thiết lập giá trị cho SignatureStandard
        /// </summary>
        public static LibESign.SignatureStandard SignatureStandard {
        	get {
        		INIConfigValue val = Config.GetValue("SignatureStandard");
        		// A missing key and an unparsable value both fall back to Pkcs7. Any integer
        		// parses, even one that matches no enum member, and it is returned as is.
        		if (val == null) { return LibESign.SignatureStandard.Pkcs7; }
        		try { return (LibESign.SignatureStandard)int.Parse(val.Value); }
        		catch { return LibESign.SignatureStandard.Pkcs7; }
        	}
        	set {
        		if (Config != null) {
        			// The enum is stored as its integer value, so renumbering the enum members
        			// changes the meaning of existing settings files.
        			Config.SetValue("SignatureStandard", ((int)value).ToString());
        		}
        	}
        }

        /// <summary>
        /// Lấy/thiết lập giá trị cho SignatureHashAlgorithm
        /// Mặc định thuật toán SHA256
        /// </summary>
        public static LibESign.HashAlgorithm SignatureHashAlgorithm
        {
            get {
                INIConfigValue val = Config.GetValue("SignatureHashAlgorithm");
                // The signature hash defaults to SHA256, while the timestamp hash defaults to SHA1
                // (DEF_TSHA). The two are set separately.
                if (val == null) { return LibESign.HashAlgorithm.SHA256; }
                try { return (LibESign.HashAlgorithm)int.Parse(val.Value); }
                catch { return LibESign.HashAlgorithm.SHA256; }
        	}
        	set {
        		if (Config != null) {
        			Config.SetValue("SignatureHashAlgorithm", ((int)value).ToString());
        		}
        	}
        }
        
        /// <summary>
        /// Lấy/thiết lập "Chỉ dùng chứng thư số hợp lệ khi ký"
        /// </summary>
        public static bool CheckCertificate
        {
            get { 
            	INIConfigValue val = Config.GetValue("check-certificate");
            	// An absent key means true here, not DEF_VALID_CERT_ONLY. Key names, hyphenated or
            	// not, are the file format and must stay as written.
            	return val == null ? true : val.BoolValue;
            }
            set {
            	if (Config != null) { 
            		Config.SetValue("check-certificate", value.ToString());
            	}
            }
        }
        
        /// <summary>
        /// Lấy/thiết lập "Chỉ hiển thị chứng thư số hợp lệ"
        /// </summary>
        public static bool ShowValidCert
        {
            get { 
            	INIConfigValue val = Config.GetValue("ShowValidCert");
            	// An absent key means false.
            	return val == null ? false : val.BoolValue;
            }
            set { 
            	if (Config != null) { 
            		Config.SetValue("ShowValidCert", value.ToString());
            	}
            }
        }
        
        /// <summary>
        /// Lấy/thiết lập "Chỉ hien thị chứng thư số trên máy khi ký"
        /// </summary>
        public static bool ShowLocalCert
        {
            get {
            	INIConfigValue val = Config.GetValue("ShowLocalCert");
            	// An absent key means false.
            	return val == null ? false : val.BoolValue;
           	}
            set { 
            	if (Config != null) { 
            		Config.SetValue("ShowLocalCert", value.ToString());
            	}
           	}
        }
        
        /// <summary>
        /// Lấy/thiết lập "Tổ chức cấp"
        /// </summary>
        public static string CertIssuer
        {
        	// A missing key reads as an empty string, never null.
        	get { return _conf["CertIssuer"] ?? string.Empty; }
       		set { _conf["CertIssuer"] = value; }
        }
        
        /// <summary>
        /// Lấy/thiết lập "Phương thức xác thực chưng thư số"
        /// </summary>
        public static LibESign.Certificates.VerificationType CertificateVerificationType
        {
            get {
                // Starts from OCSP and keeps it when the key is absent or does not parse as an
                // integer.
                LibESign.Certificates.VerificationType result = DEF_VERIFYTYPE;
                INIConfigValue val = Config.GetValue("CertificateVerificationType");
                if (val != null) { 
                    try { result = (LibESign.Certificates.VerificationType)int.Parse(val.Value); }	
                    catch { }
                }
                return result;
                }
            set {
                if (Config != null) {
                    Config.SetValue("CertificateVerificationType", ((int)value).ToString());
                }
            }
        }
	
        /// <summary>
        /// Cho biết có chèn dấu thời gian trong quá trình ký số hay không
        /// </summary>
        public static bool InsertTimestamp {
            get {
                INIConfigValue val = Config.GetValue("InsertTimestamp");
                // An absent key means timestamping is on.
                return val == null ? DEF_USETIMESTAMP : val.BoolValue;
            }
            set {
                if (Config != null) {
                    Config.SetValue("InsertTimestamp", value.ToString());
                }
            }
        }

        /// <summary>
        /// Lấy/thiết lập giá trị cho TSHA
        /// </summary>
        public static LibESign.HashAlgorithm TimestampingHashAlgorithm {
            get {
                INIConfigValue val = Config.GetValue("TimestampingHashAlgorithm");
                // An absent or non-integer value gives SHA1.
                if (val != null) { try { return (LibESign.HashAlgorithm)int.Parse(val.Value); } catch { } }
                return DEF_TSHA;
        	}
        	set {
        		if (Config != null) { 
        			Config.SetValue("TimestampingHashAlgorithm", ((int)value).ToString());
        		}
        	}
        }
        
        /// <summary>
        /// Lấy/thiết lập "Địa chỉ máy chủ cấp dấu thời gian (TSA)"
        /// </summary>
        public static string TSAServer {
            get {
                string val = _conf["TSAServer"];
                // An empty value also falls back to the default server, so setting an empty string
                // cannot clear it.
                return !string.IsNullOrEmpty(val) ? val : DEF_STASERVER;
            }
            set { _conf["TSAServer"] = value; }
        }

        /// <summary>
        /// Lấy/thiết lập "Tên đăng nhập dịch vụ cấp dấu thời gian (TSA)"
        /// </summary>
        public static string TSAUser {
            // Unlike CertIssuer, there is no default here. Whatever the indexer returns for a
            // missing key is passed through unchanged.
            get { return _conf["TSAUser"]; }
            set { _conf["TSAUser"] = value; }
        }

        /// <summary>
        /// Lấy/thiết lập "Mật khẩu dịch vụ cấp dấu thời gian (TSA)"
        /// </summary>
        public static string TSAPassword
        {
        	get { return _conf["TSAPassword"]; }
        	set { _conf["TSAPassword"] = value; }
        }

        /// <summary>
        /// Cho biết thiết lập chuyển đổi file .doc / .docx sang .pdf hay không
        /// </summary>
        public static bool ConvertWordToPdf
        {
            get {
                INIConfigValue val = Config.GetValue("word-to-pdf");
                // An absent key falls back to DEF_CONVDOCX.
                return val == null ? DEF_CONVDOCX : val.BoolValue;
            }
            set {
                if (Config != null) {
                    Config.SetValue("word-to-pdf", value.ToString());
                }
            }
        }
        
        public static bool ConvertExcelToPdf {
			get {
        		INIConfigValue val = Config.GetValue("excel-to-pdf");
        		// Excel conversion shares the Word default DEF_CONVDOCX but has its own key.
        		return val == null ? DEF_CONVDOCX : val.BoolValue;
        	}
        	set {
        		if (Config != null) {
        			Config.SetValue("excel-to-pdf", value.ToString());
        		}
        	}
        }

        /// <summary>
        /// Trả về đường dẫn đến file cấu hình phần mềm
        /// </summary>
        /// <returns>Đường dẫn đến file cấu hình phần mềm</returns>
        private static string ConfPath() {
            return System.IO.Path.Combine(Helper.GetUserPath(), FileName);
        }
        
        /// <summary>
        /// Lưu lại file cấu hình
        /// </summary>
        public static void Save() {
            // Setters only change the in-memory config. Nothing reaches settings.ini until this
            // runs.
            if (_conf != null) {
                string path = ConfPath();
                _conf.Save(path);
            }
        }
        
        /// <summary>
        /// Tải file cấu hình
        /// </summary>
        public static void Reload() {
            string path = ConfPath();
            try {
            	// When the file is absent or fails to load, the settings already in memory are
            	// kept. Only the first call falls back to an empty config.
            	if (System.IO.File.Exists(path)) {
            		_conf = INIConfig.Load(path);
            	}
            } catch {
                // The error is logged and not rethrown, so loading never fails the caller.
                Log.Write("[error] Error loading settings");
            }
            if (_conf == null) {
                _conf = new INIConfig();
            }
        }

    }
}
