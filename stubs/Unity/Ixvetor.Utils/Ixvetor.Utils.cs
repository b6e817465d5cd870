// Stand-in for the Ixvetor.Utils namespace (Ixvetor utilities asset): ArkenNoteFieldUIRollableTable imports it and calls nothing in it.
namespace Ixvetor.Utils { }
