/*
 * Adapts any ActionProvider type to the ActionConnector extension model. The constructor creates
 * the provider, initializes it with configuration read for its assembly, and then forwards every
 * connector member to it. Run is synchronous and is wrapped in an already completed task. The
 * provider's UI control is rendered straight to the given writer. Licensing depends on the module
 * id the provider registered.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Threading.Tasks;
using System.Collections.Specialized;
using Cybevex.Extension.Action;
using Cybevex.QAWizard;
using Microsoft.Extensions.Configuration;
using Microsoft.Practices.ServiceLocation;

namespace Cybevex.Action
{
    [Obsolete("Action providers are now obsolete. Please migrate to the new extension")]
    public class LegacyAction<T> : ActionConnector where T : ActionProvider
    {
        T m_Provider;
        public LegacyAction()
        {
            // T needs a public parameterless constructor. Any registration done in that
            // constructor, such as RegisterActionType in LegacyAction, runs here.
            m_Provider = Activator.CreateInstance<T>();

            NameValueCollection config = new NameValueCollection(StringComparer.Ordinal);

            //Fetch config
            var configuration = ServiceLocator.Current.GetInstance<IConfigurationRoot>();
            string assembly = m_Provider.GetType().AssemblyQualifiedName;
            string sourceAssembly = assembly.Substring(0, assembly.IndexOf(",", assembly.IndexOf(",") + 1));
            string providerName = Guid.NewGuid().ToString();
            
            var assemblySection = configuration.GetSection("LegacyActions:" + sourceAssembly);
            // The first pass reads the section key as written, with the space after the comma. The
            // second pass reads it with all spaces removed, so settings under either key form are
            // used. A key found in both sections is added twice to the collection.
            for (int i = 0; i < 2; i++)
            {
                if (i == 1)
                {
                    assemblySection = configuration.GetSection("LegacyActions:" + sourceAssembly.Replace(" ", ""));
                }

                foreach (var configSetting in assemblySection.GetChildren())
                {
                    config.Add(configSetting.Key, configSetting.Value);
                }
            }

            // Each wrapper instance gives its provider a newly generated GUID as its name.
            m_Provider.Initialize(providerName, config);
        }

        public override ExtensionIdentity ExtensionIdentity
        {
            get
            {
                var guid = m_Provider.ActionTypeID();
                return new ExtensionIdentity { Id = guid, Name = guid.ToString() };
            }
            protected set
            {
            }
        }

        public override Task<ActionResult> RunAsync(Cybevex.QAWizard.ActionProperties properties)
        {
            // Because Run is called before the task is created, an exception from Run is thrown
            // directly by the call rather than stored in the task.
            return Task.FromResult(m_Provider.Run(properties));
        }

        public override void WriteHtml(Cybevex.QAWizard.ActionProperties properties, TextWriter writer)
        {
            WebControl ctrl = m_Provider.CustomUI(properties);
            var controls = ctrl.Controls;

            using (var htmlWriter = new HtmlTextWriter(writer))
            {
                ctrl.RenderControl(htmlWriter);
            }
        }

        public override bool SupportsRun()
        {
            return m_Provider.SupportsRun();
        }

        public override bool SupportsUI()
        {
            return m_Provider.SupportsUI();
        }

        public override bool IsLicensed(Guid businessUnitGuid)
        {
            var module = m_Provider.RegisteredModuleId;
            // A provider with no registered module id counts as licensed for every business unit.
            return String.IsNullOrEmpty(module)
                || Controller.LicenseController.HasModule(businessUnitGuid, module);
        }
    }
}
