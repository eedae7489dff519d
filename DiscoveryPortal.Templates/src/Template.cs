/*
 * Base for all saved templates. The constructor stamps Created and LastMod with the current UTC
 * time, which derived factories' object initializers can overwrite.
 */
using System;

namespace DiscoveryPortal.Templates
{
    public abstract record Template
    {
        public DateTime Created { get; init; }

        public TemplateId Id { get; init; }

        public DateTime LastMod { get; init; }

        public string Name { get; set; }

        public abstract TemplateType Type { get; }

        protected Template()
        {
            Created = DateTime.UtcNow;
            LastMod = DateTime.UtcNow;
        }
    }
}
