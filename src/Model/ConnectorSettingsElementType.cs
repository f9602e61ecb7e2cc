using System;
using System.Collections.Generic;

namespace Cybevex.Model
{
    /// <summary>
    /// One provider setting that Manage sets.
    /// </summary>
    public class ConnectorSettingsElementType
    {
        public string ElementValue { get; set; }
    }

    /// <summary>
    /// The settings of one settings type, by element Guid.
    /// </summary>
    public class ConnectorSettingsElementTypeCollection : Dictionary<Guid, ConnectorSettingsElementType>
    {
    }
}
