MastersToolkit|https://downloads.example/PatchNotes/MastersToolkit.txt
