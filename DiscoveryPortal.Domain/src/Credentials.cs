/*
 * Base record for the credential types that other code authenticates with.
 */
using System;

namespace DiscoveryPortal.Domain;

[Serializable]
public abstract record Credentials;
