/*
 * Retry policy for the device client that allows a retry for any count below 100 and stops from
 * 100 on.
 */
using Microsoft.Azure.Devices.Client;
using System;

namespace DranoDor.IoT.Gateway
{
    class RetryPolicy : IRetryPolicy
    {
        public bool ShouldRetry(int currentRetryCount, Exception lastException, out TimeSpan retryInterval)
        {
            // A zero interval means each retry starts at once, with no wait.
            retryInterval = default(TimeSpan);

            if (currentRetryCount < 100)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
