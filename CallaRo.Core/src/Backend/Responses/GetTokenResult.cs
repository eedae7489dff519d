/*
 * Immutable record that wraps a single Uri, exposed as SasUrl.
 */
using System;

namespace CallaRo.Core.Backend.Responses
{
	internal record GetTokenResult(Uri SasUrl);
}
