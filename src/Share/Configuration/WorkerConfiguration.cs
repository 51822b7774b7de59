/*
 * Describes the worker's settings, which WorkerConfigurationManager loads from JSON, and turns
 * several of them into usable forms. The Get methods split delimited strings such as Urls and
 * AllowedFolders on demand. Assigning SupportedFileTypes rebuilds a case-insensitive lookup from
 * file extension to type name. GetDefault builds a full configuration with a standard file type
 * table, and fields it does not set keep their initializer values.
 */
using System.Collections.Generic;

namespace Quavezo.Share.Configuration
{
  using System;
  using System.Diagnostics;

  using Newtonsoft.Json;

  public class WorkerConfiguration
  {
    /// <summary>
    /// Excluded from JSON, so it is never read from or written to the configuration file and has to
    /// be assigned in code.
    /// </summary>
    [JsonIgnore]
    public string ApiKey { get; set; } = "";

    /// <summary>
    /// May list several endpoints separated by ";" or ","; GetUrls splits them.
    /// </summary>
    public string Urls { get; set; } = "http://+:8081/";

    public string AllowedOrigins { get; set; } = "*";

    public string IpAddrWhiteList { get; set; } = "";

    public string AllowedFolders { get; set; } = "*";

    public int JpegQuality { get; set; } = 80;

    public string MimeType { get; set; } = "image/png";

    public string InputsPath { get; set; }

    public string EncodingsPath { get; set; }

    public string PreviewSize { get; set; }

    public int ThumnailOperationTimeout { get; set; } = 3000;

    public int HttpOperationTimeout { get; set; } = -1;

    public int MaxThreadNumber { get; set; } = -1;

    public int ThumbnailOptions { get; set; }

    /// <summary>
    /// Same rule as FilePreviewSettings: -1 disables shell previews and any other value enables
    /// them.
    /// </summary>
    [JsonIgnore]
    public bool ShellPreviewEnabled => this.ThumbnailOptions != -1;

    public int HttpOutputBufferSize { get; set; } = 8388608;

    public int HttpInputBufferSize { get; set; } = 32768;

    public bool HttpIgnoreClientError { get; set; } = true;

    private SupportedFileTypes supportedFileTypes;

    public SupportedFileTypes SupportedFileTypes {
      get => supportedFileTypes;
      // Every assignment, including the one JSON deserialization makes, rebuilds the lookup from
      // scratch. The value, its FileTypes and each Extensions list must be non-null, since they
      // are enumerated without checks. When two types claim one extension, the first keeps it and
      // a warning is traced: ".jpg" listed under "image" and again under "video" stays "image".
      set
      {
        supportedFileTypes = value;

        var items = supportedFileTypes.FileTypes;
        SupportedFileTypeByExtensionDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (FileType item in items)
        {
          foreach (string extension in item.Extensions)
          {
            // The dictionary already ignores case, so ".JPG" and ".jpg" are the same key either
            // way; keys are stored in lowercase.
            var extLower = extension.ToLower();
            if (!SupportedFileTypeByExtensionDict.ContainsKey(extLower))
            {
              SupportedFileTypeByExtensionDict.Add(extLower, item.name);
            }
            else
            {
              Trace.TraceWarning("Invalid config, key [" + extLower + "]->[" + SupportedFileTypeByExtensionDict[extLower] + "] already exist");
            }
          }
        }
      }
    }
    
    public bool Secure { get; set; }

    public string WorkerIp { get; set; } = "{IP_ADDRESS}";

    public int WorkerPort { get; set; } = 8081;

    /// <summary>
    /// Null until SupportedFileTypes is first assigned, so a configuration deserialized without
    /// that key has no lookup.
    /// </summary>
    [JsonIgnore]
    public Dictionary<string, string> SupportedFileTypeByExtensionDict { get; private set; }

    /// <summary>
    /// Null or empty input gives an empty array, and empty segments are dropped, so "a;b,,c" gives
    /// three entries; the other Get methods follow the same rule.
    /// </summary>
    public string[] GetUrls()
    {
      var urls = new string[0];
      if (!string.IsNullOrEmpty(Urls))
      {
        urls = Urls.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
      }

      return urls;
    }

    public string[] GetAllowedOrigins()
    {
      var allowedOrigins = new string[0];
      if (!string.IsNullOrEmpty(AllowedOrigins))
      {
        allowedOrigins = AllowedOrigins.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
      }

      return allowedOrigins;
    }
    public string[] GetIpAddrWhiteList()
    {
      var ipAddresses = new string[0];
      if (!string.IsNullOrEmpty(IpAddrWhiteList))
      {
        ipAddresses = IpAddrWhiteList.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
      }

      return ipAddresses;
    }

    public string[] GetAllowedFolders()
    {
      var allowedFolders = new string[0];
      if (!string.IsNullOrEmpty(AllowedFolders))
      {
        allowedFolders = AllowedFolders.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
      }

      return allowedFolders;
    }

    /// <summary>
    /// The file type table is built first and passed through the SupportedFileTypes setter, so the
    /// returned object already has its extension lookup filled.
    /// </summary>
    public static WorkerConfiguration GetDefault()
    {
      SupportedFileTypes supTypes = new SupportedFileTypes()
      {
        FileTypes = new List<FileType>()
          {
              new FileType()
                  {
                      name = "image",
                      Extensions = new List<string>()
                      {
                          ".jpg",
                          ".jpeg",
                          ".png",
                          ".gif",
                          ".bmp",
                          ".tif"
                      }
                  },
              new FileType()
                  {
                      name = "cef-media",
                      Extensions = new List<string>()
                      {
                          ".webm",
                          ".svg"
                      }
                  },
              new FileType()
              {
                  name = "video",
                  Extensions = new List<string>()
                  {
                      ".3gp",
                      ".3g2",
                      ".mov",
                      ".avi",
                      ".mpg",
                      ".mpeg",
                      ".mp4",
                      ".mxf",
                      ".flv",
                      ".mkv",
                      ".wmv",
                      ".asf",
                      ".ogg",
                      ".ogm",
                      ".ts",
                      ".aiff",
                      ".vob",
                      ".mp3",
                      ".flac",
                  }
              },

              new FileType()
              {
                name = "ms-word",
                Extensions = new List<string>()
                {
                  ".doc",
                  ".docx",
                }
              },

              new FileType()
              {
                name = "ms-excel",
                Extensions = new List<string>()
                {
                  ".xls",
                  ".xlsx",
                }
              },

              new FileType()
              {
                name = "ms-powerpoint",
                Extensions = new List<string>()
                {
                  ".ppt",
                  ".pptx",
                }
              },
              new FileType()
              {
                name = "acrobat-reader",
                Extensions = new List<string>()
                {
                  ".pdf",
                }
              },
              new FileType()
              {
                name = "source",
                Extensions = new List<string>()
                {
                  ".vmfu",
                }
              },
              new FileType()
              {
                name = "scenario",
                Extensions = new List<string>()
                {
                  ".zip",
                }
              }
          }
      };

      return new WorkerConfiguration()
      {
        Urls = "http://+:8081/",
        PreviewSize = "Medium",
        JpegQuality = 80,
        InputsPath = @"C:\quavezo\inputs",
        EncodingsPath = @"C:\quavezo\encodings",
        SupportedFileTypes = supTypes,
        WorkerIp =  "{IP_ADDRESS}",
        WorkerPort = 8081,
        Secure = false
      };
    }
  }

  /// <summary>
  /// The lowercase name is used as the JSON key and is the value stored in the extension lookup.
  /// </summary>
  public class FileType
  {
    public string name { get; set; }

    public List<string> Extensions { get; set; }
  }

  public class SupportedFileTypes
  {
    public List<FileType> FileTypes { get; set; }
  }

  public class AdditionalFileTypes
  {
    public List<FileType> FileTypes { get; set; }
  }
}
