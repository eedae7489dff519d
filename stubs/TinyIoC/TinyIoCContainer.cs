// Small stand-in for the TinyIoC container that this part carried as source (only its three enums
// are in the repo, and no registry serves it). It holds the members this part calls: interface and
// instance registrations, factory registrations, singleton or multi-instance lifetimes, and
// constructor injection with named parameter overloads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TinyIoC
{
    /// <summary>
    /// Constructor arguments given by parameter name; they apply to the type being resolved only,
    /// not to the dependencies built for it.
    /// </summary>
    internal sealed class NamedParameterOverloads : Dictionary<string, object>
    {
        public NamedParameterOverloads()
        {
        }

        public NamedParameterOverloads(IDictionary<string, object> data) : base(data)
        {
        }

        public static NamedParameterOverloads FromIDictionary(IDictionary<string, object> data)
        {
            return data as NamedParameterOverloads ?? new NamedParameterOverloads(data);
        }

        public static NamedParameterOverloads Default => new NamedParameterOverloads();
    }

    internal sealed class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type, string reason)
            : base($"Unable to resolve type: {type.FullName}. {reason}")
        {
        }
    }

    internal sealed class TinyIoCContainer : IDisposable
    {
        /// <summary>
        /// One registration per type and no names; TinyIoC keys registrations by type and name, so
        /// named ones can sit side by side.
        /// </summary>
        private readonly Dictionary<Type, Registration> registrations = new Dictionary<Type, Registration>();
        private readonly object padlock = new object();

        /// <summary>
        /// The container registers itself, so types can take it as a constructor argument.
        /// </summary>
        public TinyIoCContainer()
        {
            Register(this);
        }

        /// <summary>
        /// An interface registration is a singleton until AsMultiInstance is called.
        /// </summary>
        public RegisterOptions Register<TRegister, TImplementation>()
            where TRegister : class
            where TImplementation : class, TRegister
        {
            return Add(typeof(TRegister), new Registration(this, typeof(TImplementation)) { Singleton = true });
        }

        public RegisterOptions Register<TRegister>(TRegister instance)
            where TRegister : class
        {
            return Add(typeof(TRegister), new Registration(this, instance));
        }

        /// <summary>
        /// The factory runs on every resolve and gets the resolve's parameter overloads.
        /// </summary>
        public RegisterOptions Register<TRegister>(Func<TinyIoCContainer, NamedParameterOverloads, TRegister> factory)
            where TRegister : class
        {
            return Add(typeof(TRegister), new Registration(this, (c, p) => factory(c, p)));
        }

        public T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T), NamedParameterOverloads.Default);
        }

        public T Resolve<T>(NamedParameterOverloads parameters) where T : class
        {
            return (T)Resolve(typeof(T), parameters);
        }

        public object Resolve(Type type, NamedParameterOverloads parameters)
        {
            Registration registration;
            lock (padlock)
            {
                registrations.TryGetValue(type, out registration);
            }

            if (registration != null)
            {
                return registration.GetObject(parameters);
            }

            // Unregistered concrete classes are built on the spot, as with AttemptResolve.
            if (CanConstruct(type))
            {
                return Construct(type, parameters);
            }

            throw new TinyIoCResolutionException(type, "It is not registered and can't be constructed.");
        }

        /// <summary>
        /// Only forgets the registrations; TinyIoC also disposes the singletons it built that
        /// implement IDisposable.
        /// </summary>
        public void Dispose()
        {
            lock (padlock)
            {
                registrations.Clear();
            }
        }

        private RegisterOptions Add(Type type, Registration registration)
        {
            lock (padlock)
            {
                registrations[type] = registration;
            }

            return new RegisterOptions(registration);
        }

        private bool IsResolvable(Type type)
        {
            lock (padlock)
            {
                if (registrations.ContainsKey(type))
                {
                    return true;
                }
            }

            return CanConstruct(type);
        }

        /// <summary>
        /// Delegates are never built here, so a Func&lt;T&gt; dependency fails unless registered,
        /// whereas TinyIoC makes such factories itself.
        /// </summary>
        private static bool CanConstruct(Type type)
        {
            return type.IsClass && !type.IsAbstract && type != typeof(string) && !type.IsArray
                   && !typeof(Delegate).IsAssignableFrom(type) && !type.ContainsGenericParameters;
        }

        /// <summary>
        /// Uses the public constructor with the most parameters that can all be met, each from
        /// the overloads by name or else from the container.
        /// </summary>
        private object Construct(Type type, NamedParameterOverloads parameters)
        {
            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length);

            foreach (var constructor in constructors)
            {
                var constructorParameters = constructor.GetParameters();
                if (!constructorParameters.All(p => IsOverloaded(p, parameters) || IsResolvable(p.ParameterType)))
                {
                    continue;
                }

                var arguments = constructorParameters
                    .Select(p => IsOverloaded(p, parameters)
                        ? parameters[p.Name]
                        : Resolve(p.ParameterType, NamedParameterOverloads.Default))
                    .ToArray();

                return constructor.Invoke(arguments);
            }

            throw new TinyIoCResolutionException(type, "No constructor has parameters that can all be resolved.");
        }

        private static bool IsOverloaded(ParameterInfo parameter, NamedParameterOverloads parameters)
        {
            return parameters.TryGetValue(parameter.Name, out var value)
                   && (value == null ? !parameter.ParameterType.IsValueType : parameter.ParameterType.IsInstanceOfType(value));
        }

        internal sealed class RegisterOptions
        {
            private readonly Registration registration;

            public RegisterOptions(Registration registration)
            {
                this.registration = registration;
            }

            public RegisterOptions AsSingleton()
            {
                registration.Singleton = true;
                return this;
            }

            public RegisterOptions AsMultiInstance()
            {
                registration.Singleton = false;
                return this;
            }
        }

        internal sealed class Registration
        {
            private readonly TinyIoCContainer container;
            private readonly Func<TinyIoCContainer, NamedParameterOverloads, object> factory;
            private readonly Type implementationType;
            private object instance;

            public Registration(TinyIoCContainer container, Type implementationType)
            {
                this.container = container;
                this.implementationType = implementationType;
            }

            public Registration(TinyIoCContainer container, object instance)
            {
                this.container = container;
                this.instance = instance;
                Singleton = true;
            }

            public Registration(TinyIoCContainer container, Func<TinyIoCContainer, NamedParameterOverloads, object> factory)
            {
                this.container = container;
                this.factory = factory;
            }

            public bool Singleton { get; set; }

            public object GetObject(NamedParameterOverloads parameters)
            {
                if (factory != null)
                {
                    return factory(container, parameters);
                }

                if (!Singleton)
                {
                    return container.Construct(implementationType, parameters);
                }

                if (parameters.Count != 0)
                {
                    throw new ArgumentException("Cannot specify parameters for singleton types");
                }

                lock (this)
                {
                    return instance ??= container.Construct(implementationType, parameters);
                }
            }
        }
    }
}
