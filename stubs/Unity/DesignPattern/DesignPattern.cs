// Stand-in for the DesignPattern namespace (design-pattern asset): ArkenNoteFieldUIControllable imports it and calls nothing in it.
namespace DesignPattern { }
