/*
 * Defines an exception type that only this assembly can construct, while any caller may catch it.
 */
using System;
using System.Collections.Concurrent;

using MQTTnet;
using MQTTnet.Formatter;
using NUlid;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace CydeDex
{
    public class RpcError : Exception {
        internal RpcError(string message) : base(message)
        {
        }
        /// <summary>
        /// Keeps the causing exception as InnerException for handlers.
        /// </summary>
        internal RpcError(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
