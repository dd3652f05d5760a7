// Stand-in of the CRM 4.0 SDK (Microsoft.Crm.Sdk): only the types and members that the plug-ins call.
using System;
using System.Collections.Generic;

namespace Microsoft.Crm.Sdk
{
    /// <summary>
    /// A plug-in that CRM runs at a step of a message's pipeline.
    /// </summary>
    public interface IPlugin
    {
        void Execute(IPluginExecutionContext context);
    }

    /// <summary>
    /// What a plug-in is handed: the message's parameters, the variables shared between its steps
    /// and the services.
    /// </summary>
    public interface IPluginExecutionContext
    {
        PropertyBag InputParameters { get; }
        PropertyBag SharedVariables { get; }
        ICrmService CreateCrmService(bool useSystemUser);
        IMetadataService CreateMetadataService(bool useSystemUser);
    }

    /// <summary>
    /// The CRM service: runs requests and creates records.
    /// </summary>
    public interface ICrmService
    {
        Response Execute(Request request);
        Guid Create(BusinessEntity entity);
    }

    /// <summary>
    /// The metadata service; the plug-ins call none of its members.
    /// </summary>
    public interface IMetadataService
    {
    }

    /// <summary>
    /// A request to the CRM service.
    /// </summary>
    public abstract class Request
    {
    }

    /// <summary>
    /// The answer to a request.
    /// </summary>
    public abstract class Response
    {
    }

    /// <summary>
    /// A record that the CRM service can create.
    /// </summary>
    public abstract class BusinessEntity
    {
    }

    /// <summary>
    /// Named values, such as a context's input parameters and shared variables.
    /// </summary>
    public class PropertyBag
    {
        public PropertyBag()
        {
            Properties = new List<PropertyBagEntry>();
        }

        public List<PropertyBagEntry> Properties { get; private set; }

        public bool Contains(string name)
        {
            return Properties.Exists(e => e.Name == name);
        }

        public object this[string name]
        {
            get { return Properties.Find(e => e.Name == name).Value; }
            set
            {
                var entry = Properties.Find(e => e.Name == name);
                if (entry == null)
                    Properties.Add(new PropertyBagEntry(name, value));
                else
                    entry.Value = value;
            }
        }
    }

    /// <summary>
    /// One named value of a property bag.
    /// </summary>
    public class PropertyBagEntry
    {
        public PropertyBagEntry(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// A record of any entity, given by its name and its properties.
    /// </summary>
    public class DynamicEntity : BusinessEntity
    {
        public DynamicEntity(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public PropertyCollection Properties { get; set; }
    }

    /// <summary>
    /// The properties of a dynamic entity.
    /// </summary>
    public class PropertyCollection : List<Property>
    {
    }

    /// <summary>
    /// An attribute of a dynamic entity.
    /// </summary>
    public abstract class Property
    {
        public string Name { get; protected set; }
    }

    /// <summary>
    /// An attribute holding a value of type T.
    /// </summary>
    public abstract class Property<T> : Property
    {
        protected Property(string name, T value)
        {
            Name = name;
            Value = value;
        }

        public T Value { get; private set; }
    }

    public class StringProperty : Property<string>
    {
        public StringProperty(string name, string value) : base(name, value)
        {
        }
    }

    public class PicklistProperty : Property<Picklist>
    {
        public PicklistProperty(string name, Picklist value) : base(name, value)
        {
        }
    }

    public class CrmBooleanProperty : Property<CrmBoolean>
    {
        public CrmBooleanProperty(string name, CrmBoolean value) : base(name, value)
        {
        }
    }

    public class CrmDateTimeProperty : Property<CrmDateTime>
    {
        public CrmDateTimeProperty(string name, CrmDateTime value) : base(name, value)
        {
        }
    }

    /// <summary>
    /// The number of a picklist option.
    /// </summary>
    public class Picklist
    {
        public Picklist(int value)
        {
            Value = value;
        }

        public int Value { get; private set; }
    }

    public class CrmBoolean
    {
        public CrmBoolean(bool value)
        {
            Value = value;
        }

        public bool Value { get; private set; }
    }

    /// <summary>
    /// A date and time as CRM takes it, in its string form.
    /// </summary>
    public class CrmDateTime
    {
        public CrmDateTime(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    /// <summary>
    /// A reference to a record by its entity name and id.
    /// </summary>
    public class Lookup
    {
        public Lookup(string type, Guid value)
        {
            Type = type;
            Value = value;
        }

        public string Type { get; private set; }
        public Guid Value { get; private set; }
    }

    /// <summary>
    /// A reference to an entity by its name.
    /// </summary>
    public class EntityNameReference
    {
        public EntityNameReference(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
