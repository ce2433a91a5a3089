using System;
using System.Diagnostics;
using System.Linq;
using Ixbedor.Insight.InstallManager.Model;
using log4net;
using SQLTypeEnum = Ixbedor.Insight.InstallManager.Model.SQLTypeEnum;

namespace Ixbedor.Insight.InstallManager.Helpers
{
    /// <summary>
    /// List entry for server types, providers and presets. Code holds an enum member name and is
    /// the key Find matches; Text is the visible label; Image is a resource path or empty.
    /// </summary>
    class SQLListItem
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(SQLListItem));
        /// <summary>
        /// Gets or sets the Server type code.
        /// </summary>
        /// <value>
        /// String name of a value from <see cref="SQLTypeEnum"/>.
        /// </value>
        public string Code { get; set; }
        /// <summary>
        /// Gets or sets the Server name.
        /// </summary>
        /// <value>
        /// String value.
        /// </value>
        public string Text { get; set; }
        /// <summary>
        /// Gets or sets the image path.
        /// </summary>
        /// <value>
        /// String value.
        /// </value>
        public string Image { get; set; }
        private SQLListItem()
        {
            _logger.Debug("Start empty constructor");
        }
        public SQLListItem(string code, string text, string image)
        {
            _logger.Debug("Start");
            Code = code;
            Text = text;
            Image = image;
        }
        /// <summary>
        /// Provides String representation of SQL server type.
        /// </summary>
        /// <returns>
        /// String object.
        /// </returns>
        public override string ToString()
        {
            // List controls with no display path show this, so Text sets the visible label.
            return Text.ToString();
        }
    }
}
