/*
 * Declares a contract to add RequestData arrays, with a bool result, clear a queue and start a
 * background worker.
 */
using System.Collections.Concurrent;
using Elvilia.Data.Models;
using Elvilia.Data.Models.Net;

namespace Elvilia.Data
{
  public interface IRetryJobProcessor
  {
    bool AddRequest(RequestData[] requests);
    void ClearQueue();
    void StartBackgroundWorker();
  }
}
