/*
 * Checks how ThemeManager moves between themes: at a set pace as platforms are passed, through
 * timed and condition-driven fades started directly as coroutines, and when a newer fade replaces
 * an older one. Most tests start a game with fixed platforms and a finished tutorial. They then
 * use a fresh Example.Game only to advance time while the coroutine runs. Values are read back
 * through the first target of a theme's first instruction of each type.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The example's themes: Meadow, Desert and Snow in the first world, each setting the
    /// platform and sky colours, the fog, the wind and the sky texture.
    /// </summary>
    [Collection("game")]
    public class ThemeTests
    {
        /// <summary>
        /// numPlatformsBeforeNew 2 changes the theme every two platforms, so seven planks pass
        /// through all three themes and wrap around.
        /// </summary>
        private const string EVERY_TWO_PLATFORMS = "{ \"gameplaySettings\": { \"numPlatformsBeforeNew\": 2, \"usePlatformAnimals\": false, \"helperLineSettings\": { \"tutorialDistance\": 100 }, \"platformSettings\": [ { \"platformStart\": 0, \"minDistance\": 4, \"maxDistance\": 4, \"smallPlatformProb\": 0, \"mediumPlatformProb\": 1, \"largePlatformProb\": 0 } ] } }";

        /// <summary>
        /// First throws if no theme has the name, which fails the test at once.
        /// </summary>
        private static Theme Named(string name)
        {
            return ThemeManager.Instance.themes.First(theme => theme.name == name);
        }

        private static ThemeProperty Target(Theme theme, ThemeProperty.Type type)
        {
            // Only the first matching instruction and its first target are read; later ones are
            // not checked.
            return theme.instructions.First(instruction => instruction.type == type).targets[0];
        }

        [Fact]
        public void ThemesChangeEveryFewPlatformsAndWrapToTheFirst()
        {
            var play = Play.Run(EVERY_TWO_PLATFORMS);
            play.Planks(7);
            Assert.Equal(new[] { "Meadow", "Desert", "Snow", "Meadow", "Desert" },
                play.Lines.Where(line => line.StartsWith("[theme] ") && !line.Contains(":")).Select(line => line.Substring(8)));
            Assert.True(play.Saw("[theme] Desert faded to: Platform _Color RGBA(0.899, 0.700, 0.300, 1.000), Sky _Color RGBA(0.999, 0.800, 0.501, 1.000), Sky _FogDensity 0.30, Sky _Wind (0.3, 0.0, 0.7, 0.0), Sky _MainTex Dunes"));
            // After the fade, ambient light matches the colour of the material behind Desert's
            // float target.
            Assert.True(Target(Named("Desert"), ThemeProperty.Type.FLOAT).material.GetColor("_Color") == RenderSettings.ambientLight);

            // Quitting returns to the first theme.
            play.Game.Execute("quit");
            play.Game.Wait(1);
            Assert.Equal("Meadow", ThemeManager.Instance.current.name);
        }

        [Fact]
        public void ATimedFadeEndsOnTheThemesValues()
        {
            new Play(Play.FIXED_PLATFORMS, Play.TUTORIAL_DONE);
            Theme snow = Named("Snow");
            // StartCoroutine returns at the first yield, so the rest of the fade runs only while
            // the game waits.
            ThemeManager.Instance.StartCoroutine(ThemeManager.Instance.GoToTheme(snow, 0.5f));
            var game = new Example.Game();
            game.Wait(0.25f);
            // At 0.25 s, halfway through the 0.5 s fade, the colour is not yet Snow's.
            Assert.False(snow.instructions[0].color == Target(snow, ThemeProperty.Type.COLOR).GetColour());
            // 0.75 s in all is past the fade's end, so every property holds Snow's final value.
            game.Wait(0.5f);
            Assert.True(snow.instructions[0].color == Target(snow, ThemeProperty.Type.COLOR).GetColour());
            Assert.Equal(0.6f, Target(snow, ThemeProperty.Type.FLOAT).GetFloat(), 3);
            Assert.True(new Vector4(0.6f, 0, 0.4f, 0) == Target(snow, ThemeProperty.Type.VECTOR).GetVector());
            Assert.Equal("Flakes", Target(snow, ThemeProperty.Type.TEXTURE).GetTexture().name);
        }

        [Fact]
        public void AConditionalFadeFollowsItsConditionAndStopsAtOne()
        {
            new Play(Play.FIXED_PLATFORMS, Play.TUTORIAL_DONE);
            Theme desert = Named("Desert");
            ThemeProperty fog = Target(desert, ThemeProperty.Type.FLOAT);
            float progress = 0.5f;
            ThemeManager.Instance.StartCoroutine(ThemeManager.Instance.GoToThemeConditional(desert, () => progress));
            var game = new Example.Game();
            game.Wait(0.1f);
            // At half progress the fog is 0.2, short of Desert's 0.3; full progress reaches 0.3.
            Assert.Equal(0.2f, fog.GetFloat(), 3);
            progress = 1f;
            game.Wait(0.1f);
            Assert.Equal(0.3f, fog.GetFloat(), 3);
            progress = 0.5f;
            // Reaching 1 ended the fade, so it writes no more: lowering progress and zeroing the
            // fog leaves 0.
            fog.SetFloat(0f);
            game.Wait(0.1f);
            Assert.Equal(0f, fog.GetFloat());
        }

        [Fact]
        public void TheNextThemeAfterTheLastIsTheFirst()
        {
            new Play(Play.FIXED_PLATFORMS, Play.TUTORIAL_DONE);
            ThemeManager.Instance.current = Named("Snow");
            // current is set before the first yield, so it can be read straight after
            // StartCoroutine.
            ThemeManager.Instance.StartCoroutine(ThemeManager.Instance.GoToNext());
            Assert.Equal("Meadow", ThemeManager.Instance.current.name);
        }

        [Fact]
        public void ANewerThemeStopsAnOlderFade()
        {
            new Play(Play.FIXED_PLATFORMS, Play.TUTORIAL_DONE);
            var game = new Example.Game();
            ThemeManager.Instance.StartCoroutine(ThemeManager.Instance.GoToTheme(Named("Desert"), 2f));
            game.Wait(0.5f);
            // Snow starts while Desert still has 1.5 s to run; three seconds later Snow's values
            // and name remain, so the older fade never finished over them.
            ThemeManager.Instance.StartCoroutine(ThemeManager.Instance.GoToTheme(Named("Snow"), 0.1f));
            game.Wait(3f);
            Assert.Equal(0.6f, Target(Named("Snow"), ThemeProperty.Type.FLOAT).GetFloat(), 3);
            Assert.Equal("Snow", ThemeManager.Instance.current.name);
        }
    }
}
