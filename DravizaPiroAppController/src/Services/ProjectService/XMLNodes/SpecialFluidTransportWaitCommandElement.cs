using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Services.ProjectService.XMLNodes
{
  /// <summary>
  /// Element to represent a SpecialFluidTransportWaitCommand.
  /// </summary>
  public class SpecialFluidTransportWaitCommandElement : FluidTransportElement
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SpecialFluidTransportWaitCommandElement"/> class.
    /// </summary>
    /// <param name="transport">The transport.</param>
    /// <param name="xdoc">The current xml document instance.</param>
    public SpecialFluidTransportWaitCommandElement(SpecialFluidTransportWaitCommand transport, XmlDocument xdoc)
      : base(transport, xdoc, "SpecialFluidTransportWaitCommandElement")
    {
      // Adds the wait attributes after the base constructor has written the common transport
      // attributes.
      CreateNode(transport, xdoc);
    }

    /// <summary>
    /// Creates the node.
    /// </summary>
    /// <param name="transport">The transport.</param>
    /// <param name="xdoc">The current xml document instance.</param>
    private void CreateNode(SpecialFluidTransportWaitCommand transport, XmlDocument xdoc)
    {
      FluidTransport = transport;

      XmlAttribute attr = xdoc.CreateAttribute("isWaitingForUserConfirmation");
      // Written with bool.ToString, giving "True" or "False", which bool.TryParse reads back
      // without regard to case.
      attr.InnerText = transport.ShouldWaitOnUserConfirmation.ToString();
      this.Attributes.Append(attr);

      attr = xdoc.CreateAttribute("waitDurationSeconds");
      // Written with the current culture, while int.TryParse reads with the current culture too. A
      // culture change between save and load could alter the digits.
      attr.InnerText = transport.WaitDuration.ToString();
      this.Attributes.Append(attr);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SpecialFluidTransportWaitCommandElement"/> class.
    /// </summary>
    /// <param name="node">The node.</param>
    /// <param name="guidToObject">The guid to object map.</param>
    public SpecialFluidTransportWaitCommandElement(XmlNode node, Dictionary<Guid, ModelBase> guidToObject)
      : base(node, guidToObject)
    {
      SpecialFluidTransportWaitCommand wc = FluidTransport as SpecialFluidTransportWaitCommand;
      bool value = false;
      // A value that fails to parse becomes false. A missing attribute throws a
      // NullReferenceException, because the indexer returns null.
      bool.TryParse(node.Attributes["isWaitingForUserConfirmation"].Value, out value);
      wc.ShouldWaitOnUserConfirmation = value;

      int intValue = 0;
      // A value that fails to parse becomes a duration of 0 seconds. For example, "12.5" fails as
      // an int and loads as 0.
      int.TryParse(node.Attributes["waitDurationSeconds"].Value, out intValue);
      wc.WaitDuration = intValue;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SpecialFluidTransportWaitCommandElement"/> class.
    /// </summary>
    /// <param name="transport">The transport.</param>
    /// <param name="xdoc">The current xml document instance.</param>
    /// <param name="nodeName">Name of the node.</param>
    protected SpecialFluidTransportWaitCommandElement(SpecialFluidTransportWaitCommand transport, XmlDocument xdoc, string nodeName)
      : base(transport, xdoc, nodeName)
    {
      CreateNode(transport, xdoc);
    }

    /// <summary>
    /// Creates the fluid transport.
    /// </summary>
    protected override FluidTransport CreateFluidTransport()
    {
      // The base class loading code calls this to get the concrete instance, which the node
      // constructor then casts to set the wait fields.
      return new SpecialFluidTransportWaitCommand();
    }
  }
}
