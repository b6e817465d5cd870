// Stand-in for the ItemUpgrades namespace (item upgrades asset): DrasavoTilePresetText and DrasavoTilePresetRepeatable each imports it and calls nothing in it.
namespace ItemUpgrades { }
