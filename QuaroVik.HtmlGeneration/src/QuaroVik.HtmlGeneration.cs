/*
 * Turns JSON describing either one message or a thread of records into an HTML file by filling a
 * template file that sits beside the assembly. Each public entry point parses the text, enriches
 * the JSON in place (generation timestamp, alignment, image flags, base64 data URIs) and only then
 * renders, because the templates read keys the enrichment adds. Rendering loads and caches the
 * template, cuts out the repeatable message and attachment blocks with regexes, copies them once
 * per record or attachment, and swaps every {{key}} for an HTML-encoded value. Some image formats
 * are first re-encoded to JPEG in a shared temp folder; the temporary file is deleted after it is
 * read into the data URI.
 */
using ImageMagick;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;


namespace QuaroVik.HtmlGeneration
{
    /// <summary>
    /// Thrown for blank input, JSON that deserializes to null, and thread data with a missing or
    /// empty records array.
    /// </summary>
    public class HtmlGenerationException : Exception
    {
        public HtmlGenerationException() : base() { }

        public HtmlGenerationException(string message) : base(message) { }

        public HtmlGenerationException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Constructor used by runtime serialization to rebuild the exception from stored data.
        /// </summary>
        protected HtmlGenerationException(
          SerializationInfo info,
          StreamingContext context) : base(info, context)
        { }
    }

    /// <summary>
    /// Holds no instance state; the template cache is static, so every instance and thread shares
    /// it.
    /// </summary>
    public class HtmlGenerator
    {
        // Constants
        private const string DecodedLineBreak = "<br>";
        /// <summary>
        /// What "&lt;br&gt;" becomes after WebUtility.HtmlEncode; ReplaceBaseKeys turns it back
        /// into a real break.
        /// </summary>
        private const string EncodedLineBreak = "&lt;br&gt;";

        /// <summary>
        /// Used when the thread JSON has no controlNumberLabel.
        /// </summary>
        private const string DefaultControlNumberLabel = "Control ID";

        // Msg Keys
        private static readonly string[] MsgKeys = ["GeneratedDate", "CommunicationType", "SentDate", "Status", "From", "To", "MessageBody"];
        /// <summary>
        /// Placeholders are matched case-sensitively as {{key}}, so the message template uses these
        /// PascalCase names and the thread template uses the camelCase lists below.
        /// </summary>
        private static readonly string[] MsgAttachmentKeys = ["ImageDisplay", "base64Image", "AttachmentFileName"];

        // Thread Keys
        private static readonly string[] ThreadKeys = ["generatedDate", "dailyThreadId", "masterThreadId", "participants"];
        /// <summary>
        /// Mixes fields from the input record with controlNumberLabel, alignment and placeholder,
        /// which ProcessThreadData writes onto each record.
        /// </summary>
        private static readonly string[] ThreadMsgKeys = ["controlNumberLabel", "controlNumber", "dateTime", "sender", "alignment", "placeholder", "text"];
        private static readonly string[] ThreadAttachmentKeys = ["imageDisplay", "base64Image", "attachmentFileName"];

        // Regex
        private static readonly Regex MsgAttachmentRegex = new(
            @"<div[^>]*class=""[^""]*\battachments\b[^""]*""[^>]*>.*?<div.*?</div>.*?</div>",
            RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// With Singleline the dots span newlines, and the lazy quantifiers stop at the earliest
        /// closing tags that satisfy the count. The match becomes the per-record block, so it must
        /// include the attachment block inside it.
        /// </summary>
        private static readonly Regex ThreadMsgRegex = new(
            @"<div\s+class=""message""[^>]*>.*?<div\s+class=""attachment""[^>]*>.*?</div>.*?</div>.*?</div>.*?</div>",
            RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Matched against the whole page, so it finds the first attachment div; when that div lies
        /// inside the first message block, the result is a substring of the message template, which
        /// lets GenerateMessagesHtml find it in each message copy.
        /// </summary>
        private static readonly Regex ThreadAttachmentRegex = new(
            @"<div\s+class=""attachment""[^>]*>.*?</div>.*?</div>",
            RegexOptions.Compiled | RegexOptions.Singleline);

        // Paths
        private static readonly ConcurrentDictionary<string, HtmlTemplateData> TemplateCache = new();
        private static readonly string ThreadTemplateFilePath;
        private static readonly string MessageTemplateFilePath;

        // Constructors
        static HtmlGenerator()
        {
            // Template paths are fixed once per process relative to the loaded assembly, so both
            // HTML files must be deployed next to it.
            var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            MessageTemplateFilePath = Path.Combine(directory, "message_template.html");
            ThreadTemplateFilePath = Path.Combine(directory, "24hour_thread_template.html");
        }

        /// <summary>
        /// Malformed JSON surfaces as the deserializer's own exception, while the literal null is
        /// reported as HtmlGenerationException.
        /// </summary>
        public void GenerateHtmlFromMessageData(string messageData, string outputFilePath)
        {
            if (string.IsNullOrWhiteSpace(messageData))
            {
                throw new HtmlGenerationException("messageData is null or empty.");
            }

            var json = JsonSerializer.Deserialize<JsonObject>(messageData) ??
                throw new HtmlGenerationException("JSON data is invalid.");

            // Must run before rendering, because GeneratedDate, ImageDisplay and base64Image exist
            // only after this call.
            ProcessMessageData(json);
            GenerateMsgHtml(MessageTemplateFilePath, json, outputFilePath);
        }

        public void GenerateHtmlFromThreadData(string threadData, string outputFilePath)
        {
            if (string.IsNullOrWhiteSpace(threadData))
            {
                throw new HtmlGenerationException("threadData is null or empty.");
            }

            var json = JsonSerializer.Deserialize<JsonObject>(threadData) ??
                throw new HtmlGenerationException("JSON data is invalid.");

            // Rejects an empty records array before any output file is written.
            ProcessThreadData(json);
            GenerateThreadHtml(ThreadTemplateFilePath, json, outputFilePath);
        }

        private static void ProcessMessageData(JsonObject json)
        {
            // The "u" format is the universal sortable pattern ending in "Z", always taken from
            // UTC.
            json["GeneratedDate"] = DateTime.UtcNow.ToString("u");

            var to = json["To"]?.ToString();
            // Spaces are added only if no "; " exists yet: "A;B" becomes "A; B", while "A; B;C" is
            // left as is.
            if (!string.IsNullOrWhiteSpace(to) && to.Contains(";") && !to.Contains("; "))
            {
                json["To"] = to.Replace(";", "; ");
            }

            // Attachments
            if (json["Attachments"] is not JsonArray attachments)
            {
                // With no Attachments array nothing else is set, and GenerateMsgHtml removes the
                // attachment block.
                return;
            }

            foreach (var attachment in attachments!)
            {
                var filePath = attachment["NativeFilePath"]?.ToString();
                // IsSupportedImageType also demands an existing non-empty file, so a missing file
                // is hidden rather than thrown on; conversion errors here are not caught and reach
                // the caller.
                if (filePath != null && ImageGenerator.IsSupportedImageType(filePath))
                {
                    attachment["ImageDisplay"] = "visible";
                    attachment["base64Image"] = ImageGenerator.GenerateBase64ImageData(filePath);
                }
                else
                {
                    attachment["ImageDisplay"] = "hidden";
                    attachment["base64Image"] = string.Empty;
                }
            }
        }

        private static void ProcessThreadData(JsonObject json)
        {
            var messages = json["records"] as JsonArray;
            if (messages is null || messages.Count == 0)
            {
                throw new HtmlGenerationException("Invalid or empty JSON records");
            }

            json["generatedDate"] = DateTime.UtcNow.ToString("u");

            // Copied onto each record so the per-message block can fill {{controlNumberLabel}}
            // from its own record.
            var controlNumberLabel = json["controlNumberLabel"]?.ToString() ?? DefaultControlNumberLabel;

            // The first record's sender owns the left side: senders A, B, A give align-left,
            // align-right, align-left. A record with no sender matches only when the first also
            // has none.
            var senderOfFirstMessage = messages[0]["sender"]?.ToString();
            foreach (var message in messages)
            {
                message["alignment"] = message["sender"]?.ToString() == senderOfFirstMessage ? "align-left" : "align-right";
                // Only a JSON true yields the "placeholder" CSS class; an absent or false flag
                // leaves it empty.
                message["placeholder"] = message["isPlaceholder"]?.GetValue<bool>() == true ? "placeholder" : string.Empty;

                message["controlNumberLabel"] = controlNumberLabel;

                if (message["attachments"] is JsonArray attachments)
                {
                    foreach (var attachment in attachments)
                    {
                        var filePath = attachment["attachmentPath"]?.ToString();
                        try
                        {
                            var displayName = attachment["displayName"]?.ToString();
                            // A non-empty displayName wins; otherwise the name comes from the last
                            // segment of attachmentPath.
                            attachment["attachmentFileName"] = string.IsNullOrEmpty(displayName) ? Path.GetFileName(filePath) : displayName;

                            if (ImageGenerator.IsSupportedImageType(filePath))
                            {
                                attachment["imageDisplay"] = "visible";
                                attachment["base64Image"] = ImageGenerator.GenerateBase64ImageData(filePath);
                            }
                            else
                            {
                                attachment["imageDisplay"] = "hidden";
                                attachment["base64Image"] = string.Empty;
                            }
                        }
                        catch (Exception ex)
                        {
                            VELMELIA.Logging.Log.Error($"Failed to embed attachment image: {filePath}.{Environment.NewLine}Error: {ex}");
                            attachment["imageDisplay"] = "hidden";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cached per path, so the regexes passed by the first caller decide the blocks for the
        /// process lifetime. A null regex leaves that block null. Under concurrency GetOrAdd may
        /// run the factory more than once, but only one result is kept.
        /// </summary>
        private static HtmlTemplateData GetTemplateData(string templateFilePath, Regex? msgRegex, Regex? attachmentRegex)
        {
            return TemplateCache.GetOrAdd(templateFilePath, path =>
            {
                var html = File.ReadAllText(path);
                var msg = msgRegex?.Match(html).Value;
                var attachment = attachmentRegex?.Match(html).Value;
                return new HtmlTemplateData(html, msg, attachment);
            });
        }

        private static void GenerateMsgHtml(string templateFilePath, JsonObject json, string outputFilePath)
        {
            var templateData = GetTemplateData(templateFilePath, null, MsgAttachmentRegex);
            var html = new StringBuilder(templateData.HtmlTemplate);

            // Base keys are filled across the whole page first, so the attachment block must
            // contain none of them, or it would no longer equal AttachmentTemplate and the
            // replacement below would miss it.
            ReplaceBaseKeys(html, json, MsgKeys);

            var attachmentsHtml = json["Attachments"] is JsonArray attachments
                ? GenerateAttachmentsHtml(templateData.AttachmentTemplate, attachments, MsgAttachmentKeys)
                : string.Empty;
            // Swaps the single template block for the filled copies, or for an empty string, which
            // removes it.
            html.Replace(templateData.AttachmentTemplate, attachmentsHtml);

            File.WriteAllText(outputFilePath, html.ToString());
        }

        /// <summary>
        /// The message template is extracted here as well, and like the attachment block it must
        /// hold no thread-level placeholder to survive ReplaceBaseKeys unchanged.
        /// </summary>
        private static void GenerateThreadHtml(string templateFilePath, JsonObject json, string outputFilePath)
        {
            var templateData = GetTemplateData(templateFilePath, ThreadMsgRegex, ThreadAttachmentRegex);
            var html = new StringBuilder(templateData.HtmlTemplate);

            ReplaceBaseKeys(html, json, ThreadKeys);
            var messagesHtml = json["records"] is JsonArray messages
                ? GenerateMessagesHtml(templateData, messages)
                : string.Empty;
            html.Replace(templateData.MessageTemplate, messagesHtml);

            File.WriteAllText(outputFilePath, html.ToString());
        }

        /// <summary>
        /// Each record gets a fresh copy of the message block. Its own keys are filled, and its
        /// nested attachment block is replaced with filled copies before the result is appended on
        /// its own line.
        /// </summary>
        private static string GenerateMessagesHtml(HtmlTemplateData template, JsonArray messages)
        {
            var item = new StringBuilder();

            foreach (var message in messages)
            {
                var html = new StringBuilder(template.MessageTemplate);

                ReplaceBaseKeys(html, message, ThreadMsgKeys);

                var attachmentsHtml = message["attachments"] is JsonArray attachments
                    ? GenerateAttachmentsHtml(template.AttachmentTemplate, attachments, ThreadAttachmentKeys)
                    : string.Empty;
                html.Replace(template.AttachmentTemplate, attachmentsHtml);

                item.AppendLine(html.ToString());
            }

            return item.ToString();
        }

        /// <summary>
        /// Missing or null keys become empty strings, so unfilled placeholders disappear. Strings
        /// insert their raw text, while numbers, arrays and objects insert their JSON text.
        /// </summary>
        private static void ReplaceBaseKeys(StringBuilder html, JsonNode json, string[] keys)
        {
            var replaceLineBreak = false;

            foreach (var key in keys)
            {
                var value = json[key] is var jsonKeyValue && jsonKeyValue is not null
                    ? WebUtility.HtmlEncode(jsonKeyValue.ToString())
                    : string.Empty;

                // Values are HTML-encoded before insertion, so a "<br>" in the data arrives as
                // "&lt;br&gt;"; noting it here lets one pass below turn those back into real line
                // breaks.
                if (!replaceLineBreak && value.Contains(EncodedLineBreak))
                {
                    replaceLineBreak = true;
                }

                html.Replace("{{" + key + "}}", value);
            }

            // For efficiency only replace once
            if (replaceLineBreak)
            {
                // Runs once over the whole builder after all keys, so it also converts any encoded
                // break already present in the template text.
                html.Replace(EncodedLineBreak, DecodedLineBreak);
            }
        }

        /// <summary>
        /// Each pass appends a new copy and then replaces keys across the whole builder; earlier
        /// copies are already filled, so only the newest one changes. Two attachments give two
        /// copies, each ending in a newline. Line breaks are not decoded here.
        /// </summary>
        private static string GenerateAttachmentsHtml(string attachmentTemplate, JsonArray attachments, string[] keys)
        {
            var item = new StringBuilder();
            foreach (var attachment in attachments)
            {
                item.AppendLine(attachmentTemplate);

                foreach (var key in keys)
                {
                    var value = WebUtility.HtmlEncode(attachment[key]?.ToString() ?? string.Empty);
                    item.Replace("{{" + key + "}}", value);
                }
            }
            return item.ToString();
        }
    }

    /// <summary>
    /// MessageTemplate and AttachmentTemplate are exact substrings of HtmlTemplate or null, which
    /// is what the StringBuilder.Replace calls depend on.
    /// </summary>
    public class HtmlTemplateData(string htmlTemplate, string messageTemplate, string attachmentTemplate)
    {
        public string HtmlTemplate { get; } = htmlTemplate;
        public string MessageTemplate { get;  } = messageTemplate;
        public string AttachmentTemplate { get; } = attachmentTemplate;
    }

    public class ImageConverter
    {
        private const string JpegMimeType = "image/jpeg";

        // This value is based on HTML email template CSS styling
        private const uint DefaultMaxWidth = 1200;

        // This value is a trade-off so that file size is smaller while still being acceptable matching the size as the source image
        private const uint DefaultQuality = 80;

        /// <summary>
        /// Picks a temp .jpg path and converts into it. If the conversion fails with "No such file
        /// or directory", the temp folder is recreated and the call is retried exactly once; any
        /// other failure, or a second one, is logged and rethrown. The caller deletes the file.
        /// </summary>
        public static void ConvertImage(string inputFilePath, out string tempImagePath, out string mimeType, int retries=0)
        {
            try
            {
                tempImagePath = Utilities.GetTempFileName(".jpg");
                mimeType = JpegMimeType;

                ConvertImageToJpg(inputFilePath, tempImagePath, DefaultMaxWidth, DefaultQuality);
            }
            catch (Exception ex)
            {
                if (retries == 0 && ex.Message.Contains("No such file or directory"))
                {
                    Utilities.CreateTempFolder();
                    ConvertImage(inputFilePath, out tempImagePath, out mimeType, retries + 1);
                }
                else
                {
                    VELMELIA.Logging.Log.Error($"Failed to convert {inputFilePath}. Error: {ex.ToLogMessage()}");
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads at 8-bit depth, writes JPEG at the given quality, and only shrinks images: height
        /// 0 lets Magick keep the ratio, so 3000x2000 becomes 1200x800, while 800 wide stays
        /// unchanged.
        /// </summary>
        public static void ConvertImageToJpg(string inputFilePath, string outputFilePath, uint maxWidth=DefaultMaxWidth, uint quality=DefaultQuality)
        {
            var settings = new MagickReadSettings
            {
                Depth = 8,
            };

            using var image = new MagickImage(inputFilePath, settings);
            image.Format = MagickFormat.Jpeg;
            image.Quality = quality;

            // Strip metadata when possible to reduce size
            image.Strip();

            // Resize the image (retains aspect ratio)
            if (image.Width > maxWidth)
            {
                image.Resize(maxWidth, 0);
            }

            // Progressive JPEG streaming
            image.Settings.Interlace = Interlace.Plane;

            // 4:2:0 chroma subsampling halves colour resolution in both directions to shrink the
            // file.
            image.Settings.SetDefine(MagickFormat.Jpeg, "sampling-factor", "4:2:0");

            image.Write(outputFilePath);
        }
    }

    public class ImageGenerator
    {
        /// <summary>
        /// Embedded byte-for-byte under these MIME types.
        /// </summary>
        public static readonly Dictionary<string, string> NoConversionMimeTypes = new(StringComparer.OrdinalIgnoreCase)
        {
            [".png"] = "image/png",
            [".jpg"] = "image/jpeg",
            [".jpeg"] = "image/jpeg",
            [".gif"] = "image/gif",
            [".bmp"] = "image/bmp",
            [".ico"] = "image/x-icon",
            [".svg"] = "image/svg+xml"
        };

        /// <summary>
        /// Re-encoded to JPEG before embedding, so the data URI always says image/jpeg.
        /// </summary>
        public static readonly Dictionary<string, string> ConversionMimeTypes = new(StringComparer.OrdinalIgnoreCase)
        {
            [".tif"] = "image/tiff",
            [".tiff"] = "image/tiff",
            [".heic"] = "image/heic",
            [".avif"] = "image/avif",
            [".webp"] = "image/webp"
        };

        /// <summary>
        /// Static initializers run in textual order, so both source maps are already filled when
        /// this union is built.
        /// </summary>
        private static readonly Dictionary<string, string> AllMimeTypes = BuildAllMimeTypes();

        private static Dictionary<string, string> BuildAllMimeTypes()
        {
            var combined = new Dictionary<string, string>(
                NoConversionMimeTypes.Count + ConversionMimeTypes.Count,
                StringComparer.OrdinalIgnoreCase);

            foreach (var entry in NoConversionMimeTypes) combined[entry.Key] = entry.Value;
            foreach (var entry in ConversionMimeTypes) combined[entry.Key] = entry.Value;

            return combined;
        }

        /// <summary>
        /// Throws FileNotFoundException for a missing file and NotSupportedException for an unknown
        /// extension. A converted file such as "photo.HEIC" ends up as
        /// "data:image/jpeg;base64,...".
        /// </summary>
        public static string GenerateBase64ImageData(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("Image file not found.", filePath);
            }

            var extension = GetExtension(filePath);

            if (ConversionMimeTypes.TryGetValue(extension, out _))
            {
                string? tempFile = null;
                try
                {
                    ImageConverter.ConvertImage(filePath, out tempFile, out string convertedMimeType);
                    return BuildDataUri(tempFile, convertedMimeType);
                }
                finally
                {
                    // Runs on success and on failure; TryDeleteFile swallows errors, including a
                    // null path when conversion failed before assigning one.
                    Utilities.TryDeleteFile(tempFile);
                }
            }

            if (NoConversionMimeTypes.TryGetValue(extension, out var mimeType))
            {
                return BuildDataUri(filePath, mimeType);
            }

            throw new NotSupportedException($"Unsupported image type: {filePath}");
        }

        /// <summary>
        /// Requires a non-blank path, a known extension, and an existing file with at least one
        /// byte; zero-byte files count as unsupported.
        /// </summary>
        public static bool IsSupportedImageType(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                return false;

            var extension = GetExtension(filePath);
            if (!AllMimeTypes.ContainsKey(extension))
                return false;

            var fileInfo = new FileInfo(filePath);
            return fileInfo.Exists && fileInfo.Length > 0;
        }

        private static string BuildDataUri(string filePath, string mimeType)
        {
            var base64 = Convert.ToBase64String(File.ReadAllBytes(filePath));

            // The capacity covers "data:", the MIME type, ";base64," and the payload, so the
            // builder does not need to grow.
            return new StringBuilder("data:", 6 + mimeType.Length + 8 + base64.Length)
                .Append(mimeType)
                .Append(";base64,")
                .Append(base64)
                .ToString();
        }

        private static string GetExtension(string filePath)
        {
            // Returns an empty string for a path without an extension, which matches no map key.
            return Path.GetExtension(filePath).ToLowerInvariant();
        }
    }

    /// <summary>
    /// Property names match the keys read from message JSON.
    /// </summary>
    public class MessageData
    {
        public string CommunicationType { get; set; }
        public string SentDate { get; set; }
        public string Status { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string MessageBody { get; set; }
        public List<Attachment> Attachments { get; set; }
    }

    public class Attachment
    {
        /// <summary>
        /// The key ProcessMessageData reads to find each attachment's image.
        /// </summary>
        public string NativeFilePath { get; set; }

        public string AttachmentFileName { get; set; }
    }

    public class Utilities
    {
        /// <summary>
        /// Shared location for converted images under the system temp path.
        /// </summary>
        private static string tempFolder = Path.Combine(Path.GetTempPath(), "EdaTemp", "HtmlGeneration");

        /// <summary>
        /// Ensures the folder exists before the first temp file name is handed out.
        /// </summary>
        static Utilities()
        {
            CreateTempFolder();
        }

        /// <summary>
        /// CreateDirectory does nothing if the folder already exists, so this is also used to
        /// restore a deleted folder.
        /// </summary>
        public static void CreateTempFolder()
        {
            Directory.CreateDirectory(tempFolder);
        }

        /// <summary>
        /// Draws random names until one does not exist, then appends the extension, for example
        /// ".jpg". The file itself is not created here.
        /// </summary>
        public static string GetTempFileName(string extension="")
        {
            string tempFileName;
            do
            {
                tempFileName = Path.Combine(tempFolder, Path.GetRandomFileName()) + extension;
            }
            while (File.Exists(tempFileName));

            return tempFileName;
        }

        /// <summary>
        /// Any exception, such as a null path or a locked file, gives false; File.Delete on a file
        /// that no longer exists does not throw, so that case returns true.
        /// </summary>
        public static bool TryDeleteFile(string filePath)
        {
            try
            {
                File.Delete(filePath);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
