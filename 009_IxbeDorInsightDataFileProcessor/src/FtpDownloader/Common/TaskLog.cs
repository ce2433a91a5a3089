/*
 * A data-contract record of one task event, carrying the source file and its size, the target
 * folder, the event type, text and names for logging. Message and Details are cut to 255 and 750
 * characters whenever they are set, which also covers values set during deserialization.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader.Common
{
  [DataContract, DebuggerDisplay("Source = {SourceFile}")]
  public sealed class TaskLog
  {
    private string _message;
    private string _details;

    [DataMember]
    public long? Id { get; set; }

    [DataMember]
    public TaskDS Task { get; set; }

    [DataMember]
    public Uri SourceFile { get; set; }

    [DataMember]
    public long? SourceSize { get; set; }

    [DataMember]
    public string TargetFolder { get; set; }

    [DataMember]
    public TaskLogEventType EventType { get; set; }

    [DataMember]
    public string Message
    {
      get { return _message; }
      set
      {
        // A 300-character message is stored as its first 255 characters; null and empty values
        // pass through unchanged.
        if (!string.IsNullOrEmpty(value) && value.Length > 255)
        {
          value = value.Substring(0, 255);
        }

        _message = value;
      }
    }

    [DataMember]
    public string Details
    {
      get { return _details; }
      set
      {
        // Same rule as Message with a 750-character limit, so a longer value keeps only its first
        // 750 characters.
        if (!string.IsNullOrEmpty(value) && value.Length > 750)
        {
          value = value.Substring(0, 750);
        }

        _details = value;
      }
    }

    [DataMember]
    public DateTime Created { get; set; }

    [DataMember]
    public string ServerName { get; set; }

    [DataMember]
    public string TaskName { get; set; }
  }
}
