/*
 * A log4net rolling file appender that serves as a template for per-tenant log files. For each
 * tenant passed to Register or Update, every MultiTenancyLogAppender on the root logger gets a
 * matching TenantAppender. It writes to a Tenants/<tenantId> subfolder beside the template's file,
 * copies the template's settings, and uses a TenantFilter to pass only events whose thread
 * TenantId property matches. Before tenant appenders are created, each template's layout is
 * rebuilt as MtConversionPatternPrefix plus its original pattern. SetTenantId stores the thread
 * property that the filters read, and GetAllLogFiles lists the files of either the templates or
 * one tenant's appenders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace IxbeDor.Insight.Common.Logs
{
    public class MultiTenancyLogAppender : RollingFileAppender  {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (MultiTenancyLogAppender));

        private static readonly string _tenatsFolderName = "Tenants";

        /// <summary>
        /// Prepended to the template's original pattern once tenants are added; the rebuilt layout
        /// is also what tenant appenders copy.
        /// </summary>
        public string MtConversionPatternPrefix { get; set; }

        /// <summary>
        /// Track SM conversion pattern to recreate MT appenders on update
        /// </summary>
        private string SmConversionPattern { get; set; }

        /// <summary>
        /// With isActive true, the tenant's appenders are removed and recreated; with false they
        /// are only removed.
        /// </summary>
        public static void Update(string tenantId, bool isActive)
        {
            UpdateAppenders(new[] { tenantId }, isActive);
        }

        public static void Unregister(string tenantId)
        {
            UpdateAppenders(new[] { tenantId }, false);
        }

        public static void Register(params string[] tenantIds)
        {
            UpdateAppenders(tenantIds);
        }

        private static void UpdateAppenders(string[] tenantIds, bool isAdd = true)
        {
            // Null and empty ids are dropped, so they never create or remove appenders.
            tenantIds = tenantIds.Where(t => !string.IsNullOrEmpty(t)).ToArray();

            try
            {
                var repository = (Hierarchy) LogManager.GetRepository();
                var root = repository.Root;
                IAppenderAttachable attachable = root;
                if (attachable != null)
                {
                    // Appenders are copied to an array first, so the collection can be changed
                    // below while these queries are read.
                    var multiTenancyAppenders = attachable.Appenders.ToArray().OfType<MultiTenancyLogAppender>();

                    var tIds = tenantIds.ToHashSet();

                    // Existing appenders for the given ids are removed before any are added, so
                    // registering a tenant again replaces its appenders instead of duplicating
                    // them.
                    var tenantAppenders = attachable.Appenders.ToArray().OfType<TenantAppender>().Where(t => tIds.Contains(t.TenantId));

                    tenantAppenders.ForEach(a => { attachable.RemoveAppender(a);});

                    if (isAdd)
                    {

                        foreach (var multiTenancyAppender in multiTenancyAppenders)
                        {

                            // The original pattern is captured once, on the first add, so later
                            // updates rebuild from it and the prefix does not stack up.
                            if (multiTenancyAppender.SmConversionPattern == null)
                            {
                                multiTenancyAppender.SmConversionPattern =
                                    (multiTenancyAppender.Layout as PatternLayout)?.ConversionPattern;
                            }

                            // Nothing changes without at least one tenant id, or when the
                            // template's layout is not a PatternLayout.
                            if (tenantIds.Any() && multiTenancyAppender.SmConversionPattern != null)
                            {
                                var layout =
                                    new PatternLayout(multiTenancyAppender
                                                          .MtConversionPatternPrefix +
                                                      multiTenancyAppender.SmConversionPattern);

                                multiTenancyAppender.Layout = layout;
                                // The new layout and the appender must be re-activated for log4net
                                // to apply the changed settings.
                                layout.ActivateOptions();
                                multiTenancyAppender.ActivateOptions();

                            }
                            // One tenant appender is created per template per tenant, after the
                            // template's layout was replaced, so the copy carries the prefixed
                            // pattern.
                            foreach (var tenantId in tenantIds)
                            {
                                var appender = CreateAppender(multiTenancyAppender, tenantId);
                                attachable.AddAppender(appender);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including unsupported filter, layout or lock types met while
                // copying, is logged here and not thrown; appenders added before the failure stay
                // attached.
                Logger.Error("Can't configure multi tenancy logs", e);
            }
        }

        private static TenantAppender CreateAppender(MultiTenancyLogAppender template, string name)
        {
            // A template file "logs/app.log" and tenant "t1" give "logs/Tenants/t1/app.log".
            var filePath = Path.Combine(
                Path.Combine(
                    Path.Combine(
                        Path.GetDirectoryName(template.File), _tenatsFolderName), name), Path.GetFileName(template.File));

            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            var appender = new TenantAppender(name);
            appender.File = filePath;
            // The tenant filter goes first in the chain, so events for other tenants are denied
            // before the template's own filters run.
            var filter = new TenantFilter(name);
            appender.AddFilter(filter);
            filter.ActivateOptions();

            // The template's filters are copied in order; only LoggerMatchFilter and DenyAllFilter
            // can be copied, and any other type throws NotSupportedException.
            for (var f = template.FilterHead; f != null; f = f.Next) {
                appender.AddFilter(CloneF(f));
            }

            appender.AppendToFile = template.AppendToFile;
            appender.CountDirection = template.CountDirection;
            appender.DatePattern = template.DatePattern;
            appender.Encoding = template.Encoding;
            appender.ImmediateFlush = template.ImmediateFlush;
            appender.Layout = Clone(template.Layout);
            appender.LockingModel = Clone(template.LockingModel);
            appender.MaxFileSize = template.MaxFileSize;
            appender.MaxSizeRollBackups = template.MaxSizeRollBackups;
            appender.MaximumFileSize = template.MaximumFileSize;
            // For a template named "File" and tenant "t1" the appender is named "File_t1".
            appender.Name = string.Format("{0}_{1}", template.Name, name);
            appender.PreserveLogFileNameExtension = template.PreserveLogFileNameExtension;
            appender.RollingStyle = template.RollingStyle;
            appender.Threshold = template.Threshold;
            appender.StaticLogFileName = template.StaticLogFileName;
            // Activation comes last, once the file path and all settings are in place.
            appender.ActivateOptions();
            return appender;
        }

        private static IFilter CloneF(IFilter filter) {
            var loggerMatchFilter = filter as LoggerMatchFilter;
            if (loggerMatchFilter != null) {
                return new LoggerMatchFilter {
                    AcceptOnMatch = loggerMatchFilter.AcceptOnMatch,
                    LoggerToMatch = loggerMatchFilter.LoggerToMatch
                };
            }
            var denyFilter = filter as DenyAllFilter;
            if (denyFilter != null) {
                return new DenyAllFilter();
            }
            throw new NotSupportedException();
        }


        /// <summary>
        /// Only a PatternLayout's conversion pattern is copied; any other layout type throws.
        /// </summary>
        private static ILayout Clone(ILayout layout) {
            var patternLayout = layout as PatternLayout;
            if (patternLayout != null) {
                return new PatternLayout(patternLayout.ConversionPattern);
            }
            throw new NotImplementedException();
        }




        /// <summary>
        /// Only MinimalLock is supported; any other locking model throws.
        /// </summary>
        private static FileAppender.LockingModelBase Clone(FileAppender.LockingModelBase lockingModel) {
            var minimalLock = lockingModel as FileAppender.MinimalLock;
            if (minimalLock != null) {
                return new FileAppender.MinimalLock();
            }
            throw new NotImplementedException();
        }


        public static string[] GetAllLogFiles(string tenantId) {
            Logger root = ((Hierarchy)LogManager.GetRepository()).Root;
            IAppenderAttachable a = root;
            if (a != null) {
                // A null tenant id returns the template appenders' files; otherwise the files of
                // tenant appenders whose id matches, ignoring case.
                IEnumerable<FileAppender> tAppenders = tenantId==null
                    ? (IEnumerable<FileAppender>)a.Appenders.ToArray().OfType<MultiTenancyLogAppender>()
                    : a.Appenders.ToArray().OfType<TenantAppender>()
                        .Where(ap => string.Equals(ap.TenantId, tenantId, StringComparison.InvariantCultureIgnoreCase));
                return tAppenders.Select(ap => ap.File).ToArray();
            }

            return new string[0];
        }


        public static void SetTenantId(string tenantId) {
            // ThreadContext properties apply to the current thread only, so this must be set on
            // each thread whose events should reach that tenant's files.
            ThreadContext.Properties["TenantId"] = tenantId;
        }
        
    }
}
