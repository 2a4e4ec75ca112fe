/*
 * Carries one deserialized push notification to MessageReceived handlers, fixed at construction.
 */
using System;
using Elvilia.Data.Models;

namespace Elvilia.Net
{
  public class PubnubMessageEventArgs : EventArgs
  {
    public PubnubMessageEventArgs(PubnubMessage message)
    {
      Message = message;
    }

    public PubnubMessage Message { get; private set; }
  }
}
