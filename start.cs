/*
 * Builds against the mod project and runs its private Awake once by reflection.
 */
#:project src/Bombardier.csproj
#:property PublishAot=false
using System.Reflection;
using Bombardier;

typeof(BombardierMain).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(new BombardierMain(), null);
