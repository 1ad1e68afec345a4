// Stand-in for HslCommunication: namespaces the tree imports with a using but takes no type from.
namespace HslCommunication.Core.Address { internal class NamespaceMarker { } }
namespace HslCommunication.Core.IMessage { internal class NamespaceMarker { } }
namespace HslCommunication.LogNet { internal class NamespaceMarker { } }
namespace HslCommunication.BasicFramework { internal class NamespaceMarker { } }
namespace HslCommunication.Enthernet { internal class NamespaceMarker { } }
namespace HslCommunication.Enthernet.Yokogawa { internal class NamespaceMarker { } }
namespace HslCommunication.Main { internal class NamespaceMarker { } }
namespace HslCommunication.MQTT { internal class NamespaceMarker { } }
namespace HslCommunication.Reflection { internal class NamespaceMarker { } }
namespace HslCommunication.Profinet.Muji { internal class NamespaceMarker { } }
