/*
 * Runs each service call on a fresh WCF channel and releases that channel afterward. All four
 * helpers follow one pattern: create a channel from the ClientBase factory, run the caller's
 * delegate against it, then pass it to CloseCommunicationChannel in a finally block. A channel is
 * therefore cleaned up whether the call returns or throws.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Ixbedor.Insight.Node.Client {
  public abstract class NodeClientBase<TChannel> : ClientBase<TChannel>
    where TChannel:class {

    protected NodeClientBase(string endpointConfigurationName, string remoteAddress)
      : base(endpointConfigurationName, remoteAddress) {
    }

    protected void PerformAction(Action<TChannel> action) {
      // This stays null if CreateChannel throws, which turns the cleanup in finally into a no-op.
      ICommunicationObject communicationObject = null;

      try {
        var channel = CreateChannel();
        communicationObject = (ICommunicationObject) channel;

        action(channel);
      }
      finally {
        CloseCommunicationChannel(communicationObject);
      }
    }
    
    protected async Task PerformActionAsync(Func<TChannel, Task> action) {
      ICommunicationObject communicationObject = null;

      try {
        var channel = CreateChannel();
        communicationObject = (ICommunicationObject) channel;

        // Awaiting inside the try keeps the channel open until the reply arrives; returning the
        // task without awaiting would close the channel while the call is still in flight.
        await action(channel)
          .ConfigureAwait(false);
      }
      finally {
        CloseCommunicationChannel(communicationObject);
      }
    }

    protected T PerformAction<T>(Func<TChannel, T> action) {
      ICommunicationObject communicationObject = null;

      try {
        var channel = CreateChannel();
        communicationObject = (ICommunicationObject) channel;

        return action(channel);
      }
      finally {
        CloseCommunicationChannel(communicationObject);
      }
    }

    protected async Task<T> PerformActionAsync<T>(Func<TChannel, Task<T>> action) {
      ICommunicationObject communicationObject = null;

      try {
        var channel = CreateChannel();
        communicationObject = (ICommunicationObject) channel;

        return await action(channel).ConfigureAwait(false);
      }
      finally {
        CloseCommunicationChannel(communicationObject);
      }
    }

    protected void CloseCommunicationChannel(ICommunicationObject communicationObject) {
      if (communicationObject == null) {
        return;
      }
      
      // Communication and timeout errors raised while closing are swallowed, so they do not
      // replace the action's own result or exception.
      try {
        // A faulted channel cannot be closed gracefully, so it is aborted; a channel in any other
        // state gets an orderly Close.
        if (communicationObject.State != CommunicationState.Faulted) {
          communicationObject.Close();
        }
        else {
          communicationObject.Abort();
        }
      }
      catch (CommunicationException) {
      }
      catch (TimeoutException) {
      }
    }
  }
}
