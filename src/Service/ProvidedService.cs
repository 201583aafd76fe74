using System;

namespace PortablePersonality.Service
{
    /// <summary>
    /// Represents a webservice provider
    /// </summary>
    internal class ProvidedService
    {
        /// <summary>
        /// Plain data holder for one offered web service, shown in the carousel and detail fields.
        /// </summary>
        protected String m_serviceName;
        protected String m_serviceDescription;
        protected String m_serviceProvider;
        protected Uri m_serviceLink;
        protected ServiceIcon m_serviceIcon;

        /// <summary>
        /// Hidden so every instance goes through the constructor that builds the link.
        /// </summary>
        private ProvidedService()
        {}

        /// <summary>
        /// Constructor of the providerd service
        /// </summary>
        /// <param name="name">The Service Name</param>
        /// <param name="desc">The service description</param>
        /// <param name="provider">The service name provider</param>
        /// <param name="link">The URI to the service</param>
        /// <param name="icon">The icon of the service</param>
        public ProvidedService(String name, String desc, String provider, String link, ServiceIcon icon)
        {
            m_serviceName = name;
            m_serviceDescription = desc;
            m_serviceProvider = provider;
            // The link is parsed now, so a null or malformed string throws here and ServiceLink is
            // set after construction; the setter below can still assign null later.
            m_serviceLink = new Uri(link);
            m_serviceIcon = icon;
        }

        #region PROPERTIES
        /// <summary>
        /// The Service name
        /// </summary>
        public String ServiceName
        {
            get { return m_serviceName; }
            set { m_serviceName = value; }
        }

        /// <summary>
        /// The service description
        /// </summary>
        public String ServiceDescription
        {
            get { return m_serviceDescription; }
            set { m_serviceDescription = value; }
        }

        /// <summary>
        /// Name of the service provider
        /// </summary>
        public String ServiceProvider
        {
            get { return m_serviceProvider; }
            set { m_serviceProvider = value; }
        }

        /// <summary>
        /// The URI to the actual service
        /// </summary>
        public Uri ServiceLink
        {
            get { return m_serviceLink; }
            set { m_serviceLink = value; }
        }

        /// <summary>
        /// The Icon of the service provider
        /// </summary>
        public ServiceIcon Icon
        {
            get { return m_serviceIcon; }
            set { m_serviceIcon = value; }
        }

        #endregion
    }
}
