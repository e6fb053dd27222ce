/*
 * Declares two callbacks for receiving order lists, with an optional start time, and error
 * messages.
 */
using System;
using System.Collections.Generic;

namespace SampleOrderDisplay
{
  interface IOrdersSubscriber
  {
    void UpdateOrders(IList<OrderInfo> ordersList, DateTime? startTime = null);
    void OnError(string errorMessage);
  }
}
