// Stand-in for the Michsky.UI.Dark namespace (Dark UI asset): DrasavoNoteFieldUIVision and DrasavoNoteFieldUIText each imports it and calls nothing in it.
namespace Michsky.UI.Dark { }
