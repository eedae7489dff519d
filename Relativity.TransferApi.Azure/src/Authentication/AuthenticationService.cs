/*
 * Caches storage credentials taken from a provider. They are fetched lazily on the first request,
 * and replaced either by a periodic timer or when a caller reports that the credentials it used
 * are stale. Each fetch runs a Polly retry around "get from provider, then validate", retrying on
 * any exception. Every write of the cache happens under one AsyncLock, so fetches never overlap.
 * The first GetCredentialsAsync call starts the timer unless periodic refresh is disabled. The two
 * public methods wrap failures in AuthenticationException unless they already are one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Polly;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Properties;
using Relativity.TransferApi.Core.Interfaces.Authentication.Validation;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces.Exceptions.Authentication;
using Serilog;

namespace Relativity.TransferApi.Azure.Authentication
{
	/// <summary>
	/// Implementation of <see cref="IAuthenticationService" /> able to obtain DataMover token, cache it and reset periodically.
	/// </summary>
	internal class AuthenticationService : IAuthenticationService
	{
		/// <summary>
		/// Null until the first successful fetch; read without the lock on the fast path, but only
		/// ever assigned while _lock is held.
		/// </summary>
		private TapiStorageCredentials Credentials { get; set; }

		private readonly IAuthenticationProvider _authenticationProvider;
		private readonly IAuthenticationValidator<TapiStorageCredentials> _authenticationValidator;
		private readonly PeriodicTimer _periodicTimer;
		private readonly ILogger _logger;
		private readonly AuthenticationServiceConfiguration _configuration;
		private readonly AsyncLock _lock = new AsyncLock();
		private readonly bool _isPeriodicRefreshDisabled;


		public AuthenticationService(
			IAuthenticationProvider authenticationProvider,
			IAuthenticationValidator<TapiStorageCredentials> authenticationValidator,
			ILogger logger,
			AuthenticationServiceConfiguration configuration) : this(
			authenticationProvider,
			authenticationValidator,
			logger,
			configuration,
			isPeriodicRefreshDisabled: false)
		{
		}

		/// <summary>
		/// Lets a subclass turn off periodic refresh; the timer is still created and disposed, but
		/// TryToStartTimer never starts it.
		/// </summary>
		protected AuthenticationService(
			IAuthenticationProvider authenticationProvider,
			IAuthenticationValidator<TapiStorageCredentials> authenticationValidator,
			ILogger logger,
			AuthenticationServiceConfiguration configuration,
			bool isPeriodicRefreshDisabled)
		{
			_authenticationProvider = authenticationProvider;
			_authenticationValidator = authenticationValidator;
			_logger = logger;
			_configuration = configuration;
			_isPeriodicRefreshDisabled = isPeriodicRefreshDisabled;
			_periodicTimer = new PeriodicTimer(RefreshCredentialsOnPeriodicAsync, logger);
		}

		/// <inheritdoc />
		public async Task<TapiStorageCredentials> GetCredentialsAsync(CancellationToken cancellationToken)
		{
			// Checked once outside the lock so calls after the first cost no locking, and again
			// inside the lock so that, of two concurrent first callers, the second finds the value
			// the first stored and does not fetch again.
			if (Credentials == null)
			{
				using (await _lock.LockAsync(cancellationToken).ConfigureAwait(false))
				{
					try
					{
						// Runs on every locked attempt while the cache is empty, before the fetch,
						// so a failing first fetch still leaves the timer running to retry later.
						TryToStartTimer(cancellationToken);

						if (Credentials == null)
						{
							Credentials = await GetAndValidateCredentialsAsync(cancellationToken).ConfigureAwait(false);
						}
					}
					catch (AuthenticationException)
					{
						// Rethrown as is so an AuthenticationException is not wrapped a second
						// time by the general handler below.
						throw;
					}
					catch (Exception e)
					{
						throw new AuthenticationException(Resources.FailedToAuthenticateTheRequestError, e);
					}
				}
			}

			return Credentials;
		}

		/// <inheritdoc />
		public async Task<TapiStorageCredentials> GetCredentialsEnforcingRefreshAsync(
			TapiStorageCredentials previousCredentials,
			CancellationToken cancellationToken)
		{
			try
			{
				// After this returns, Credentials holds either freshly fetched credentials or ones
				// another refresh already replaced.
				await RefreshCredentialsValmeNixAsync(previousCredentials, cancellationToken).ConfigureAwait(false);
			}
			catch (AuthenticationException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new AuthenticationException(Resources.FailedToAuthenticateTheRequestError, e);
			}

			return Credentials;
		}

		private async Task<TapiStorageCredentials> GetAndValidateCredentialsAsync(CancellationToken cancellationToken)
		{
			// RetryAsync(n) allows n + 1 attempts: with 3 retries the provider and validator run
			// up to 4 times, and the last failure's exception escapes.
			return await Policy
				.Handle<Exception>()
				.RetryAsync(_configuration.NumberOfRetriesToObtainCredentials, OnInvalidCredentialsRetry)
				.ExecuteAsync(async () =>
				{
					TapiStorageCredentials credentials =
						await _authenticationProvider.GetStorageCredentialsAsync(cancellationToken).ConfigureAwait(false);
					await ValidateCredentialsAsync(credentials).ConfigureAwait(false);
					return credentials;
				}).ConfigureAwait(false);
		}

		/// <summary>
		/// Polly passes a retry count starting at 1, so the log reads 1/n up to n/n.
		/// </summary>
		private void OnInvalidCredentialsRetry(Exception exception, int retryCount)
		{
			_logger.Warning(
				exception,
				$"Retrieving credentials failed due to invalid token or exception thrown by external authentication provider. Retrying ({retryCount}/{_configuration.NumberOfRetriesToObtainCredentials}).");
		}

		/// <summary>
		/// Invoked by the timer; unlike the public paths, its failures are not wrapped in
		/// AuthenticationException here.
		/// </summary>
		private async Task RefreshCredentialsOnPeriodicAsync(CancellationToken cancellationToken)
		{
			using (await _lock.LockAsync(cancellationToken).ConfigureAwait(false))
			{
				_logger.Information("Attempting to refresh the credentials on periodic interval.");

				// Replaces the cached credentials under the same lock used by the valmenix path,
				// so the two refreshes never overlap.
				Credentials = await GetAndValidateCredentialsAsync(cancellationToken).ConfigureAwait(false);

				_logger.Information("Successfully obtained the new credentials on periodic interval.");
			}
		}

		private async Task RefreshCredentialsValmeNixAsync(
			TapiStorageCredentials previousCredentials,
			CancellationToken cancellationToken)
		{
			using (await _lock.LockAsync(cancellationToken).ConfigureAwait(false))
			{
				// Compares the caller's previous credentials with the cache using Equals. If they
				// differ, someone else already refreshed, and the cached value is returned without
				// a new fetch. An empty cache always fetches.
				if (Credentials != null && !Equals(previousCredentials, Credentials))
				{
					return;
				}

				_logger.Warning("Attempting to refresh the credentials valmenix.");

				Credentials = await GetAndValidateCredentialsAsync(cancellationToken).ConfigureAwait(false);

				_logger.Information("Successfully obtained the new credentials valmenix.");
			}
		}

		/// <summary>
		/// Logs a failed validation and rethrows it unchanged so the retry policy sees it and tries
		/// again.
		/// </summary>
		private async Task ValidateCredentialsAsync(TapiStorageCredentials credentials)
		{
			try
			{
				await _authenticationValidator.ValidateAsync(credentials).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				_logger.Error(e, "Retrieved credentials did not pass the validation.");
				throw;
			}
		}

		private void TryToStartTimer(CancellationToken cancellationToken)
		{
			if (_isPeriodicRefreshDisabled)
			{
				return;
			}

			// IsRunning keeps repeated first calls from starting the timer twice. The timer
			// is not tied to any caller's cancellation token and stops when disposed.
			if (!_periodicTimer.IsRunning)
			{
				_periodicTimer.Start(_configuration.CredentialsRefreshInterval, CancellationToken.None);
			}
		}


		/// <inheritdoc />
		public async ValueTask DisposeAsync()
		{
			// Disposal only stops the timer; the cached credentials remain in place.
			if (_periodicTimer != null)
			{
				await _periodicTimer.DisposeAsync().ConfigureAwait(false);
			}
		}
	}
}
