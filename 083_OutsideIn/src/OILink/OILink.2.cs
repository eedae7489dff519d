using OILink.API;
using OutsideIn.Annotations;
using OutsideIn.Common;
using OutsideIn.Common.Interface;
using OutsideIn.Options;
using Newtonsoft.Json;
using Relativity.Logging;
using System.IO.MemoryMappedFiles;
using System.Security.Cryptography;

namespace OILink
{
}
