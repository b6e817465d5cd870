// Stand-in for the SmartLocalization namespace (Smart Localization asset): PlaylistListUI and MusicTrackSound each imports it and calls nothing in it.
namespace SmartLocalization { }
