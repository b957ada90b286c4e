// Stand-in for Nice Vibrations (MoreMountains.NiceVibrations): no device here, so each haptic is printed.
namespace MoreMountains.NiceVibrations {
  public enum HapticTypes { LightImpact, MediumImpact, HeavyImpact, Warning }

  public static class MMVibrationManager {
    public static bool HapticsSupported() {
      return true;
    }

    public static void Haptic(HapticTypes type) {
      System.Console.WriteLine("~ haptic " + type);
    }
  }
}
