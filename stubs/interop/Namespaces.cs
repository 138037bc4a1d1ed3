// Stand-in: the remote-copy COM libraries RCCLIWRAPLib and RCMGRLib are only named in using
// lines of vcdbaPSlib, and nothing of theirs is called; these empty namespaces let those lines stand.
namespace RCCLIWRAPLib { }
namespace RCMGRLib { }
