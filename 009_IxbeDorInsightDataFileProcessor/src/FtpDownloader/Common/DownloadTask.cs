/*
 * Flattens a stored task and its server into one read-only snapshot of connection settings for a
 * download run, with the password and pass phrase already decrypted. The static constructor
 * registers the ftps and sftp schemes before any instance exists, so CreateUri can build URIs for
 * them. GetMasks splits the file mask into patterns, and IdentityComparer treats two snapshots
 * with the same task id as equal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader.Common
{
  [DebuggerDisplay("{Title}: -> \"{LocalFolder}\\{FileMask}\")}")]
  public sealed class DownloadTask
  {
    private static readonly string UriSchemeFtp = Uri.UriSchemeFtp;
    private const string UriSchemeFtpSsl = "ftps";
    private const string UriSchemeSFtp = "sftp";

    private static readonly char[] MaskDelimiter = new[] { '|' };

    private static readonly IEqualityComparer<DownloadTask> Comparer = new TaskEqualityComparer();
    private string _host;

    /// <summary>
    /// Registers FTP-style parsing with default port 990 for ftps and 22 for sftp; the built-in ftp
    /// scheme needs no registration.
    /// </summary>
    static DownloadTask()
    {
      // ReSharper disable once AssignNullToNotNullAttribute
      UriParser.Register(new FtpStyleUriParser(), UriSchemeFtpSsl, 990);
      // ReSharper disable once AssignNullToNotNullAttribute
      UriParser.Register(new FtpStyleUriParser(), UriSchemeSFtp, 22);
    }

    public DownloadTask(TaskDS task)
    {
      TaskId = task.Id;

      Title = GetTaskTitle(task);
      ServerType = task.Server.ServerType;
      Host = task.Server.Host;
      Port = task.Server.EffectivePort;
      RemoteFolder = task.Server.Folder;
      UserName = task.Server.UserName;
      Password = task.Server.GetDecryptedPassword();
      PassiveMode = task.Server.PassiveMode;
      EnableSsl = task.Server.EnableSsl;
      SslType = task.Server.SslType;
      TransferType = task.Server.TransferType;
      FileMask = task.FileMask;
      LocalFolder = task.LocalFolder;
      PassPhrase = GetPassPhrase(task);
      SecretKeyringPath = task.Server.SecretKeyringPath;
    }

    public static IEqualityComparer<DownloadTask> IdentityComparer
    {
      get { return Comparer; }
    }


    internal Guid TaskId { get; private set; }

    public string Title { get; private set; }

    public ServerType ServerType { get; private set; }

    public string Host
    {
      get => _host;
      private set
      {
        if (value == null)
        {
          _host = null;
          return;
        }

        var idx = value.IndexOf("://");
        _host = idx >= 0 ? value.Substring(idx + 3) : value;
      }
    }

    public int Port { get; private set; }

    public string RemoteFolder { get; private set; }

    public string UserName { get; private set; }

    public string Password { get; private set; }

    public bool PassiveMode { get; private set; }

    public bool EnableSsl { get; private set; }

    public SslType SslType { get; private set; }

    public TransferType TransferType { get; private set; }

    public string FileMask { get; private set; }

    public string LocalFolder { get; private set; }
    
    public string PassPhrase { get; private set; }

    public string SecretKeyringPath { get; private set; }

    private static string GetTaskTitle(TaskDS task)
    {
      var titleBuilder = new StringBuilder();
      titleBuilder.Append(task.Name);
      // A named server is prefixed with a backslash, giving "Server\Task"; otherwise the title is
      // the task name alone.
      if (task.Server != null && !string.IsNullOrEmpty(task.Server.Name))
      {
        titleBuilder.Insert(0, task.Server.Name + "\\");
      }
      return titleBuilder.ToString();
    }
    
    private static string GetPassPhrase(TaskDS task)
    {
      if (!task.UsePassPhrase)
      {
        return string.Empty;
      }

      // A pass phrase on the task wins over the server's; the result is empty when the option is
      // off or neither holds one.
      if (!string.IsNullOrEmpty(task.CryptedPassPhrase))
      {
        return CryptoManager.Decrypt(task.CryptedPassPhrase);
      }

      if (task.Server != null && !string.IsNullOrEmpty(task.Server.CryptedPassPhrase))
      {
        return CryptoManager.Decrypt(task.Server.CryptedPassPhrase);
      }

      return string.Empty;
    }

    public string[] GetMasks()
    {
      // An empty mask yields one empty pattern, so callers still loop once; empty segments are
      // dropped, so "*.csv||*.txt" gives two patterns.
      if (string.IsNullOrEmpty(FileMask))
      {
        return new[] { string.Empty };
      }

      return FileMask.Split(MaskDelimiter, StringSplitOptions.RemoveEmptyEntries);
    }

    public Uri CreateUri(string path)
    {
      var uriBuilder = new UriBuilder(
          ServerType == ServerType.Ftp ? EnableSsl ? UriSchemeFtpSsl : UriSchemeFtp : UriSchemeSFtp,
          Host,
          Port)
      {
          Path = Path.Combine(RemoteFolder ?? "", path)
      };

      return uriBuilder.Uri;
    }

    public override string ToString()
    {
      return Title;
    }

    [Serializable]
    private sealed class TaskEqualityComparer : EqualityComparer<DownloadTask>
    {
      private static readonly int NullHashCode = typeof(DownloadTask).GetHashCode();

      public override int GetHashCode(DownloadTask obj)
      {
        return obj == null ? NullHashCode : obj.TaskId.GetHashCode();
      }

      public override bool Equals(DownloadTask x, DownloadTask y)
      {
        // Identical references, including two nulls, are equal; otherwise only the task id counts,
        // matching GetHashCode.
        return x == y || (x != null && y != null && x.TaskId == y.TaskId);
      }
    }
  }
}
