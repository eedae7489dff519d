// Stand-in for the service proxy client (Relativity.Services.ServiceProxy): GetClient<T> turns a
// contract interface marked [WebService("Name")] into a proxy (Castle DynamicProxy) whose Task
// methods POST their arguments as JSON to {endpoint}/{Name}/{Method} and read the answer as the
// result. Arguments whose type has an IModelSerializer<T> in the contract's assembly go through
// its TransformForSerialize. HTTP 400 throws ValidationException, other failures ServiceException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Castle.DynamicProxy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Relativity.Kepler.Serialization;
using Relativity.Kepler.Services;
using Relativity.Services.Exceptions;

namespace Relativity.Services.ServiceProxy
{
	public enum WireProtocolVersion
	{
		JSONv13
	}

	public class KeplerServiceFactorySettings
	{
		public KeplerServiceFactorySettings(Uri baseUri, string authenticationHeaderValue, WireProtocolVersion wireProtocolVersion, HttpMessageHandler handler = null)
		{
			BaseUri = baseUri;
			AuthenticationHeaderValue = authenticationHeaderValue;
			WireProtocolVersion = wireProtocolVersion;
			Handler = handler;
		}

		public Uri BaseUri { get; }

		/// <summary>Sent with every call unless it is null or empty.</summary>
		public string AuthenticationHeaderValue { get; }

		public WireProtocolVersion WireProtocolVersion { get; }

		/// <summary>Message handler the calls go through; a plain HttpClientHandler when null.</summary>
		public HttpMessageHandler Handler { get; }
	}

	public class KeplerServiceFactory
	{
		private static readonly ProxyGenerator Generator = new ProxyGenerator();
		private readonly KeplerServiceFactorySettings _settings;
		private readonly HttpClient _httpClient;

		public KeplerServiceFactory(KeplerServiceFactorySettings settings)
		{
			_settings = settings;
			_httpClient = new HttpClient(settings.Handler ?? new HttpClientHandler(), disposeHandler: false);
		}

		public T GetClient<T>() where T : class
		{
			var service = typeof(T).GetCustomAttribute<WebServiceAttribute>();
			if (service == null)
			{
				throw new ArgumentException(typeof(T).FullName + " is not marked as a web service.");
			}

			return (T)Generator.CreateInterfaceProxyWithoutTarget(typeof(T), new ServiceCallInterceptor(this, typeof(T), service.Name));
		}

		private sealed class ServiceCallInterceptor : IInterceptor
		{
			private static readonly MethodInfo SendTyped = typeof(ServiceCallInterceptor).GetMethod(nameof(SendAsync), BindingFlags.NonPublic | BindingFlags.Instance);
			private readonly KeplerServiceFactory _factory;
			private readonly Type _contract;
			private readonly string _serviceName;

			public ServiceCallInterceptor(KeplerServiceFactory factory, Type contract, string serviceName)
			{
				_factory = factory;
				_contract = contract;
				_serviceName = serviceName;
			}

			public void Intercept(IInvocation invocation)
			{
				var method = invocation.Method;
				if (method.Name == nameof(IDisposable.Dispose) && method.GetParameters().Length == 0)
				{
					return;
				}

				var returnType = method.ReturnType;
				Type resultType;
				if (returnType == typeof(Task))
				{
					resultType = typeof(object);
				}
				else if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
				{
					resultType = returnType.GetGenericArguments()[0];
				}
				else
				{
					throw new NotSupportedException("Service methods return Task or Task<T>: " + method.Name);
				}

				var body = new JObject();
				var parameters = method.GetParameters();
				for (int i = 0; i < parameters.Length; i++)
				{
					body[parameters[i].Name] = ToWire(invocation.Arguments[i]);
				}

				invocation.ReturnValue = SendTyped.MakeGenericMethod(resultType).Invoke(this, new object[] { method.Name, body });
			}

			private async Task<TResult> SendAsync<TResult>(string methodName, JObject body)
			{
				var settings = _factory._settings;
				var address = settings.BaseUri.ToString().TrimEnd('/') + "/" + Uri.EscapeDataString(_serviceName) + "/" + methodName;
				using (var request = new HttpRequestMessage(HttpMethod.Post, address))
				{
					request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
					if (!string.IsNullOrEmpty(settings.AuthenticationHeaderValue))
					{
						var parts = settings.AuthenticationHeaderValue.Split(new[] { ' ' }, 2);
						request.Headers.Authorization = new AuthenticationHeaderValue(parts[0], parts.Length > 1 ? parts[1] : null);
					}

					using (var response = await _factory._httpClient.SendAsync(request).ConfigureAwait(false))
					{
						var text = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
						if (response.StatusCode == HttpStatusCode.BadRequest)
						{
							throw new ValidationException(text);
						}

						if (!response.IsSuccessStatusCode)
						{
							throw new ServiceException($"{_serviceName}.{methodName} failed: {(int)response.StatusCode} {response.ReasonPhrase} {text}".Trim());
						}

						if (typeof(TResult) == typeof(object) || string.IsNullOrWhiteSpace(text))
						{
							return default(TResult);
						}

						return JsonConvert.DeserializeObject<TResult>(text);
					}
				}
			}

			private JToken ToWire(object value)
			{
				if (value == null)
				{
					return JValue.CreateNull();
				}

				var serializer = FindSerializer(value.GetType());
				if (serializer != null)
				{
					return JToken.FromObject(serializer.Transform(value));
				}

				if (value is IEnumerable items && !(value is string) && !(value is IDictionary))
				{
					var array = new JArray();
					foreach (var item in items)
					{
						array.Add(ToWire(item));
					}

					return array;
				}

				return JToken.FromObject(value);
			}

			private ModelSerializer FindSerializer(Type modelType)
			{
				var hook = typeof(IModelSerializer<>).MakeGenericType(modelType);
				var type = _contract.Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && !t.IsInterface && hook.IsAssignableFrom(t));
				return type == null ? null : new ModelSerializer(Activator.CreateInstance(type, nonPublic: true), hook);
			}
		}

		private sealed class ModelSerializer
		{
			private readonly object _instance;
			private readonly MethodInfo _transform;

			public ModelSerializer(object instance, Type hook)
			{
				_instance = instance;
				_transform = hook.GetMethod("TransformForSerialize");
			}

			public object Transform(object model)
			{
				try
				{
					return _transform.Invoke(_instance, new[] { model });
				}
				catch (TargetInvocationException e) when (e.InnerException != null)
				{
					throw e.InnerException;
				}
			}
		}
	}
}
