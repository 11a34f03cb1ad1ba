/*
 * Raises ProcessFailed for subscribers such as the funnel events processor.
 */
using System;

namespace ZendeTo.Common
{
    public interface IProductFailObserver
    {
        event EventHandler ProcessFailed;
    }
}
