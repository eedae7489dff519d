/*
 * Contract that supplies the checkout validation interval as a TimeSpan.
 */
using System;
using IXVARO.Licensing.Services.Config;

namespace IXVARO.Licensing.Services.Feature
{
    internal interface ICheckOutValidatorInterval
    {
        TimeSpan GetValidationInterval();
    }
}
