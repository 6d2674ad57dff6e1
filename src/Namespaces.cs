// Namespaces that the game's files name in their usings. They hold no classes of their own.
namespace JCsLogging {
}

namespace JCsLogging.Logging {
}

namespace JCsUnityCollections {
}

namespace LibJCsUnity {
}

namespace LibProto {
}

namespace CyclingArena {
}
