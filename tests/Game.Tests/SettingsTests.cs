/*
 * Tests that the sound and music switches in the settings screen set SoundManager's global volumes
 * to zero and store the settings in PlayerPrefs so they survive a restart. Switching music back on
 * restores the volume from MusicList and resumes the same music source.
 */
using EazyTools.SoundManager;
using Sound;
using UnityEngine;
using Utils;
using Xunit;

public class SettingsTests : GameTest
{
    [Fact]
    public void SwitchingSoundAndMusicOffIsKeptAfterARestart()
    {
        Boot();
        Input("press ScreenChangeButton.GoToNextScreen @SettingsButton");

        Input("press SettingsUiSystem.SwitchSound");
        Input("press SettingsUiSystem.SwitchMusic");
        Assert.Equal(0f, SoundManager.globalUISoundsVolume);
        Assert.Equal(0f, SoundManager.globalMusicVolume);
        // The default of 1 means a missing key would fail these checks, so the zero must really
        // have been stored.
        Assert.Equal(0f, PlayerPrefs.GetFloat(PrefNames.SoundVolume, 1f));
        Assert.Equal(0f, PlayerPrefs.GetFloat(PrefNames.MusicVolume, 1f));

        Restart();

        Assert.Equal(0f, SoundManager.globalUISoundsVolume);
        Assert.Equal(0f, SoundManager.globalMusicVolume);
        // After the restart the stored zero volume also keeps the music stopped.
        Assert.False(SoundTests.Music().isPlaying);
        AssertNoExceptions();
    }

    [Fact]
    public void SwitchingMusicBackOnGivesTheListVolumeAndGoesOnWithTheTrack()
    {
        Boot();
        var music = SoundTests.Music();
        Input("press ScreenChangeButton.GoToNextScreen @SettingsButton");

        Input("press SettingsUiSystem.SwitchMusic");
        Input("wait 1");
        Assert.False(music.isPlaying);
        Input("press SettingsUiSystem.SwitchMusic");

        var list = ResourceLoader.GetData<MusicList>("MusicList");
        Assert.Equal(list.GlobalMusicVolume, SoundManager.globalMusicVolume);
        Assert.True(music.isPlaying);
        // The same AudioSource plays again, so the track goes on instead of being recreated.
        Assert.Same(music, SoundTests.Music());
    }
}
