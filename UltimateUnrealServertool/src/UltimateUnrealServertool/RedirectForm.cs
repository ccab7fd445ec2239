/*
 * Compresses an Unreal server's package files into .uz or .uz2 files under a Redirect folder and
 * uploads them over FTP, all from one Windows Forms dialog. Pressing Go checks the server root and
 * turns the chosen operation into the flags bDoAll, procindex and bUpload. It then opens a
 * progress window and starts the processor worker, which runs LoadFiles and then CompressFiles on
 * its own thread. When that worker completes, its handler starts up to 16 upload workers that
 * split the Uploads list by stride; "Upload All" skips compression and starts them at once. The
 * form's settings are read from the "RedirectForm" ini section when it is built and written back
 * when it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Net;
using uzLib;
namespace UltimateUnrealServertool
{
    public partial class RedirectForm : Form
    {
        private PictureBox pictureBox1;
        /// <summary>
        /// One dialog is shared by Browse and Add; each reads SelectedPath only after the dialog
        /// returns OK.
        /// </summary>
        private FolderBrowserDialog folderBrowserDialog1;
        private Label label1;
        private Button Browse;
        private Label label2;
        /// <summary>
        /// This label's text is the server root that every path in the class is built from. Because
        /// the field is named Directory, it hides System.IO.Directory inside the class, so file
        /// system calls have to be spelled global::System.IO.Directory.
        /// </summary>
        private Label Directory;
        /// <summary>
        /// When checked, CompressFiles skips any file whose name appears in one of the stock lists
        /// held by UploadFiles.
        /// </summary>
        private CheckBox Exclude;
        /// <summary>
        /// The selected index, from 0 to 4, chooses the operation. It is read in button1_Click, in
        /// LoadUploadFiles and again in the completion handler, so all three see the box's state at
        /// the moment they run.
        /// </summary>
        private ComboBox Operation;
        private TextBox Host;
        private Label label3;
        private TextBox User;
        private Label label4;
        private Label label5;
        private TextBox Pass;
        private Button button1;
        /// <summary>
        /// Index 1 makes CompressFiles use the .uz2 format; index 0 or no selection (-1) falls back
        /// to .uz.
        /// </summary>
        private ComboBox Compression;
        private Label label7;
        /// <summary>
        /// Set only by a successful Browse. When it is true, button1_Click skips the five-subfolder
        /// check; a path restored from the ini file leaves it false, so that path must pass
        /// IsValidPath.
        /// </summary>
        private bool bHasPath = false;
        /// <summary>
        /// The seven name lists are only ever consulted through UploadFiles by IsStockFile, which
        /// compares names case-insensitively. A name that appears twice, or in several lists, just
        /// matches on its first hit.
        /// </summary>
        private string[] Maps = { "CTF-BT486.unr", "CTF-BT666.unr", "CTF-Niven.unr", "DM-1on1-Alpha.unr", "DM-1on1-Albatross.unr", "DM-1on1-Asbestos.unr", "DM-1on1-Squader.unr", "DM-1on1-Crash.unr", "DM-1on1-Crash-Pro.unr", "DM-1on1-Desolation.unr", "DM-1on1-Desolation-Pro.unr", "DM-1on1-Golgotha.unr", "DM-1on1-IronDeity.unr", "DM-1on1-Spacious.unr", "DM-1on1-Trite.unr", "DM-1on1-Triumph.unr", "DM-1on1-Underground.unr", "DM-Agony.unr", "DM-Antalus.unr", "DM-Antalus-P.unr", "DM-Apocalypse.unr", "DM-Arcane.unr", "DM-BleakSanctuary.unr", "DM-Condemned.unr", "DM-Curse3.unr", "DM-Deck16][.unr", "DM-Deck16][SE.unr", "DM-DE-Grendel.unr", "DM-Dreary.unr", "DM-DrParaliasDark.unr", "DM-Dust.unr", "DM-End.unr", "DM-Escalation.unr", "DM-Fractal.unr", "DM-Gear.unr", "DM-Goliath.unr", "DM-Grinder.unr", "DM-Hidden.unr", "DM-Incarceration.unr", "DM-Injustice.unr", "DM-Inside.unr", "DM-Jaz.unr", "DM-Junkyard.unr", "DM-Junkyard-II2.unr", "DM-Langdark.unr", "DM-Mixer.unr", "DM-Morpheus4.unr", "DM-Morpheus5.unr", "DM-Morpheus6.unr", "DM-Necropolis.unr", "DM-Nexus.unr", "DM-Phobos2.unr", "DM-Rankin.unr", "DM-Ratchet.unr", "DM-Reinier.unr", "DM-Ronin.unr", "DM-Russka.unr", "DM-Service.unr", "DM-Sesmar.unr", "DM-Smote.unr", "DM-SunBlind.unr", "DM-Suspended.unr", "DM-Tempest.unr", "DM-Thebes.unr", "DM-Threeturrets.unr", "DM-Thornchains.unr", "DM-Verdigris2.unr", "DM-ZayedsRage.unr", "DOM-Corrugation.unr", "DOM-Corrugation3.unr", "DOM-CreekTower.unr", "DOM-Metropolitan.unr", "DOM-Outback.unr", "DOM-Rail.unr", "DOM-Trite.unr", "LCTF-Ichthyosaur.unr", "TDM-Accursed.unr", "TDM-Aphanerite.unr", "TDM-Arcade.unr", "TDM-BabShadow.unr", "TDM-Bifrost.unr", "TDM-Bluedunes.unr", "TDM-Bounce.unr", "TDM-Canyon.unr", "TDM-Cascade.unr", "TDM-Centropolis2.unr", "TDM-Common.unr", "TDM-Conflux.unr", "TDM-ConspiracyTheory.unr", "TDM-Deepblue.unr", "TDM-EdenNX.unr", "TDM-Ethereal.unr", "TDM-Eye.unr", "TDM-Firestarter.unr", "TDM-Gestalt.unr", "TDM-Golgotha.unr", "TDM-Golgotha3.unr", "TDM-Ooze.unr", "TDM-Osiris.unr", "TDM-Primal.unr", "TDM-Reflection.unr", "TDM-Serenity.unr", "TDM-Sewage.unr", "TDM-Slowmotion.unr", "TDM-Slump.unr", "TDM-Stalwart.unr", "TDM-Tornozoid.unr", "TDM-Triangle.unr", "TDM-Umerue.unr", "TDM-Underworld.unr", "Abyss-Forever.unr", "Albatross_Pro.unr", "Annubis_Pro.unr", "Arcane_Pro.unr", "Chazza-CarvedEx.unr", "Chazza-CTF-Niven3.unr", "Chazza-Hempledesert22.unr", "Chazza-Volcano.unr", "CTF-AbsoluteZero.unr", "CTF-Agony_Pro.unr", "CTF-Blue4.unr", "CTF-Bridge.unr", "CTF-CarvedEx.unr", "CTF-CarvedEx-Pro.unr", "CTF-ChildrenoftheMonolith.unr", "CTF-Conflux2.unr", "CTF-CongoTrip.unr", "CTF-Coret.unr", "CTF_Cyclonic.unr", "CTF-Data.unr", "CTF-December.unr", "CTF-Deck16].unr", "CTF-Dek.unr", "CTF-Dust2K4.unr", "CTF-Eclipse.unr", "CTF-EndWhole.unr", "CTF-ESM.unr", "CTF-Evil.unr", "CTF-Fracas.unr", "CTF-FrostBeam.unr", "CTF-Glacier2.unr", "CTF-Grid.unr", "CTF-Heavy.unr", "CTF-Hyperblast2.unr", "CTF-Junk.unr", "CTF-LavaGiant.unr", "CTF-Maul.unr", "CTF-Otokichi.unr", "CTF-Otokichi_Pro.unr", "CTF-Otokichi_SE.unr", "CTF-Otokichi_SE-Pro.unr", "CTF-RailYard.unr", "CTF-Sanitarium.unr", "CTF-Siege.unr", "CTF-Siege2001.unr", "CTF-Siege3.unr", "CTF-SIGA-RetroVision.unr", "CTF-SIGA-RiftValley-X3.unr", "CTF-Suntemple.unr", "CTF-Thera.unr", "CTF-Vampiric.unr", "CTF-Vii.unr", "CTF-Zeto.unr", "DM-Abandon].unr", "DM-Affinity-Eternal.unr", "DM-Asbestos.unr", "DM-Autorun.unr", "DM-Barricade.unr", "DM-Barricade-XL.unr", "DM-Booster.unr", "DM-Borealis.unr", "DM-Borealis_Boy_Sunny.unr", "DM-Borealis-YukesEdition.unr", "DM-Borealis_Pro.unr", "DM-Borealis_Serenity.unr", "DM-Borealis_SE.unr", "DM-Carbon.unr", "DM-Casicum.unr", "DM-Caught_In_Flux.unr", "DM-Citadel.unr", "DM-Clearcut.unr", "DM-Collusion-XL.unr", "DM-Compendium.unr", "DM-Compendium-SE.unr", "DM-Condemned_Pro.unr", "DM-Concussion.unr", "DM-Construct.unr", "DM-Culture1a.unr", "DM-Dawn-On-Lighthouse.unr", "DM-Deadlock.unr", "DM-Deadlock_Night.unr", "DM-Deadlock_Serenity.unr", "DM-DeadlockCassio.unr", "DM-Death_Space.unr", "DM-Dedicated.unr", "DM-Defiance_DW.unr", "DM-Deja_Vu.unr", "DM-Desolation.unr", "DM-Devastated_Colours.unr", "DM-Diesel.unr", "DM-Dto-HeavenNHell.unr", "DM-Edge.unr", "DM-EndWhole.unr", "DM-Equinox.unr", "DM-Evacuation24.unr", "DM-Extru.unr", "DM-Feeding_Pit.unr", "DM-Fortuna.unr", "DM-Gestation.unr", "DM-Gibs.unr", "DM-Glitch_LE.unr", "DM-Goliath_20a_Flat.unr", "DM-Gravity.unr", "DM-Gravity-Pro.unr", "DM-Grike.unr", "DM-Gush.unr", "DM-Holly.unr", "DM-Horizon.unr", "DM-Horizon-Pro.unr", "DM-Ice.unr", "DM-Invasion().unr", "DM-Jaz_Pro.unr", "DM-Jazz.unr", "DM-Junkyard-II2_7K4Edit.unr", "DM-Junkyard_SE.unr", "DM-Juntion.unr", "DM-Kalis_20b.unr", "DM-KF-Galaxy.unr", "DM-Killarv1_tobi17.unr", "DM-Killzone.unr", "DM-Liandri-Gothic.unr", "DM-Liandri-Gothic_SE.unr", "DM-Lostalpha.unr", "DM-Lostalpha_Omnislash_Pro.unr", "DM-Luna.unr", "DM-Mariel.unr", "DM-Medusa.unr", "DM-Metallurgy.unr", "DM-Mirage.unr", "DM-Morpheus.unr", "DM-Nemesis.unr", "DM-Netgun.unr", "DM-Ones.unr", "DM-Osiris.unr", "DM-Panic.unr", "DM-Panic-New.unr", "DM-Pancake.unr", "DM-Pistola.unr", "DM-Platform.unr", "DM-Powerplant.unr", "DM-Powerplant-GU.unr", "DM-Powerplant_SE.unr", "DM-Pressure.unr", "DM-Primervil.unr", "DM-Proving-Grounds.unr", "DM-Pulsing-Pipes.unr", "DM-Randori.unr", "DM-Reflex.unr", "DM-Rampage.unr", "DM-Rustydocks.unr", "DM-Salt_20b.unr", "DM-Severance.unr", "DM-Sharpedge.unr", "DM-Shibam.unr", "DM-Shifter.unr", "DM-Shrapnel2.unr", "DM-Sinister.unr", "DM-Solace.unr", "DM-Soler.unr", "DM-Verrality.unr", "DM-Zee.unr", "DOM-1on1-Desolation-Pro.unr", "DOM-1on1-Underground.unr", "DOM-Abbey.unr", "DOM-Agony.unr", "DOM-Apostasy.unr", "DOM-Asbestos.unr", "DOM-Atomic.unr", "DOM-Aztec.unr", "DOM-BA-Diabolus.unr", "DOM-BA-Trite_Requiem.unr", "DOM-Caught_In_Flux.unr", "DOM-Colossus.unr", "DOM-Corrupted.unr", "DOM-Deia.unr", "DOM-Desert.unr", "DOM-Dreary.unr", "DOM-DustUp.unr", "DOM-Empyrean.unr", "DOM-Escalation.unr", "DOM-Extinction.unr", "DOM-Extinction_Pro.unr", "DOM-Extinction2.unr", "DOM-Gemini2.unr", "DOM-Gestation.unr", "DOM-Golgotha.unr", "DOM-Igneous.unr", "DOM-Junkyard.unr", "DOM-Junkyard_SE.unr", "DOM-KF-Citadel.unr", "DOM-Liandri-Gothic.unr", "DOM-Liandri-Gothic_Deliverance.unr", "DOM-Liandri-Gothic_SE.unr", "DOM-Levelup.unr", "DOM-Limb.unr", "DOM-Lostalpha-ERJ.unr", "DOM-LostAlpha-ERJ-Pro.unr", "DOM-Mines.unr", "DOM-Minimal.unr", "DOM-Morpheus4.unr", "DOM-Morpheus5.unr", "DOM-Necropolis.unr", "DOM-Netgun-Duel.unr", "DOM-Nope.unr", "DOM-Nydus2.unr", "DOM-Orbitec.unr", "DOM-Phobos2.unr", "DOM-Rekabus.unr", "DOM-Rough.unr", "DOM-S1on1-Deck16][.unr", "DOM-S1on1-Hidden.unr", "DOM-S1on1-Liandri-Gothic.unr", "DOM-S1on1-Walls.unr", "DOM-Sesmar.unr", "DOM-Skyscrapers.unr", "DOM-Sonic.unr", "DOM-Sulphuron.unr", "DOM-The13th.unr", "DOM-Thornchains.unr", "DOM-Torment.unr", "DOM-Tsunami.unr", "DOM-Ut-Phobos.unr", "DOM-Vykin.unr", "DOM-Wedge.unr", "DOM-Wedge2.unr", "DOM-Wedge2_Pro.unr" };
        /// <summary>
        /// A field named System hides the System namespace for the rest of the class, which is why
        /// every framework type below is written with the global:: prefix.
        /// </summary>
        private string[] System ={ "UMenu.u", "UnrealShare.u", "Botpack.u", "Core.u", "Engine.u", "Fire.u", "Editor.u", "UnrealI.u", "UTMenu.u", "UnrealShare.u", "UnrealI.u", "Ded2k4.u", "UT2k3Fonts.u", "UT2k4Fonts.u", "Core.u", "D3DDrv.dll", "DareGivesMe.exe", "Default.ini", "Engine.u", "F18.u", "Fire.u", "ini.ini", "License.int", "Manual.int", "Opium.u", "OpenGLDrv.dll", "SSDrv.dll", "Editor.u", "UnrealShell11.int", "UEMenu172.ini", "UnrealTournament.ini", "UnrealI.int", "UnrealI.u", "utserver.log", "Unreal.exe", "Main.ucl", "UTMenu.u", "UTMenu-res.u", "UnrealShare-res.u", "UWEBadmin.u", "Window.u", "Botpack.u", "Core.u", "" };
        private string[] Textures ={ "UMenuVariousbgt1a.utx", "UMenuBlackkBgt.utx", "UMenuBlackkGUWt.utx", "UMenuBlackkGUWt2.utx", "UMenuBlackkGUt2.utx", "UMenuBlackkGUt3.utx", "CTF-AbsoluteZeroT.utx", "CTF-Irondust.utx", "CTF-Morigus-SE.utx", "CTF-Niven3.utx", "CTF-Voljin.utx", "CTF-AbsoluteZero.utx", "CTF-Agony.utx", "CTF-Beacon.utx", "Ctf-bt106.utx", "Ctf-bt243.utx", "CTF-Beachhead.utx", "CTF-Blue2.utx", "CTF-Blue4.utx", "CTF-BridgeFinalFixt.utx", "CTF-Chess.utx", "CTF-Cinder.utx", "CTF-CoastalRuin.utx", "CTF-Conflux.utx", "CTF-Convoy.utx", "CTF-Core.utx", "CTF-Core2XXt.utx", "CTF-Coret.utx", "CTF-Coret2.utx", "CTF-Crater.utx", "CTF_Cyclonic3.utx", "CTF-December.utx", "CTF-Deep.utx", "CTF-Deiced.utx", "CTF-Dust.utx", "CTF-Dust_2K4.utx", "CTF-Edifice.utx", "CTF-EndWhole.utx", "CTF-Eternal.utx", "CTF-Evil.utx", "CTF-Fragment.utx", "CTF-Freon_Refinery.utx", "CTF-Functional.utx", "CTF-Gauntlet2.utx", "CTF-GlacialVoltage.utx", "CTF-Grasslands.utx", "CTF-GreenPolay.utx", "CTF-GuardianTower.utx", "CTF-Guillotine.utx", "CTF-Heavy.utx", "CTF-Hyperblast2.utx", "CTF-Lava.utx", "CTF-Lostfaith.utx", "CTF-Maelstrom.utx", "CTF-Maul.utx", "CTF-Mazon.utx", "CTF-Medieval.utx", "CTF-Morpheus.utx", "CTF-Nucleus.utx", "CTF-Otokichi.utx", "CTF-OutlandsSE.utx", "CTF-Warped.utx", "Textures.utx", "UPakTex.utx", "BotPack.utx", "MinTex.utx", "MiscFX.utx", "OasisTex2.utx", "UTFonts.utx", "UTLogos.utx", "UWebTex.utx", "UTMenu-res.utx", "UWindowFonts.utx", "a-tom.utx", "a-zprisontex.utx", "a51.utx", "abbey.utx", "abdb.utx", "abularmour.utx", "acidsewer.utx", "actor.utx", "AguaFuria-s.utx", "AirEnt.utx", "alseamud.utx", "amod.utx", "antar.utx", "aqueduct.utx", "arsch.utx", "art1.utx", "BeyondUnreal.utx", "BloodTex.utx", "coffin1.utx", "coffin3.utx", "EgyptSkytex2.utx", "EgyptSkytex2A.utx", "EgyptSkytex3.utx", "EgyptSkytex3A.utx", "Eqptrl.utx", "etherealskins.utx", "EvilVenus.utx", "FaithlessSysObs.utx", "fallenangel.utx", "Fog.utx", "FontExtra.utx", "FontRed.utx", "FontSam.utx", "GladBeginTex.utx", "GlaciatorSkyTexture.utx", "go_di_integrity.utx", "go_doom_k12iii.utx", "go_doom_k13J.utx", "GoldDestTex.utx", "Guardtex.utx", "GunkFace.utx", "GunkWalls.utx", "haunted.utx", "HTeamDom.utx", "hthouse_sky.utx", "I_dominant.utx", "I_skybox_ot.utx", "I_Station_finaltex.utx", "I_Station_Shock.utx", "III_Station_2005_(02a).utx", "ii_station_feb03.utx", "II_Station_Shock_(01a).utx", "Ladder.utx", "liandricomp.utx", "Masters2005FinalV_008A.utx", "NaliBotMenu.utx", "Nocturne_previous.utx", "Nsphere_2005_(02a).utx", "NskyVersion10b.utx", "NYTexture.utx", "OceanInferno.utx", "OTCaveTex.utx", "OTFaceTex.utx", "OutPostTex.utx", "over.utx", "Pinksur.utx", "Pinksursky.utx", "Pinkworld.utx", "Pipe.utx", "PlushTex2.utx", "PlushTex3.utx", "Powerplant_destroyed.utx", "Powerplant_intact.utx", "PrimevalTex.utx", "rdm_road_v2.utx", "Rezof.utx", "rise.utx", "rkt.utx", "rrfrez.utx", "RusNalleyTex.utx", "samskins.utx", "seagatetextures.utx", "Sed-sfinal.utx", "SedJDeckX.utx", "sedsyn.utx", "set.utx", "Si-tomb.utx", "si1-2k4.utx", "Si1B-2K4.utx", "si2_sfx.utx", "sj-textures.utx", "skytest2.utx", "SnowWorld.utx", "Space.utx", "sp-final.utx", "sprint.utx", "StoneyStream.utx", "Surreal_Pink_Tex.utx", "Suspended.utx", "Swater.utx", "Tempel.utx", "temple.utx", "Temref.utx", "TestingTex.utx", "The_Bridge_Textures.utx", "Tril.utx", "TSPSkins.utx", "UDKSecondLook2.utx", "UMenu.utx", "Ut2s-final.utx", "ut2s-final2.utx", "UTArena.utx", "utassetsfin.utx", "UTbloodTex.utx", "UTcommTex.utx", "utcorptexpatched.utx", "UTdefaultTex.utx", "UTearlyST.utx", "UTExpTex.utx", "utfinalaasTex.utx", "UTgkTried.utx", "UTguntech.utx", "utguntech_3.utx", "UTifortex.utx", "UTinfantryTex.utx", "UTocktex.utx", "utpclantex.utx", "UTrillusionTex.utx", "UTrustyTex.utx", "UTsataacTex.utx", "utsilvsntinel2.utx", "UTsintel.utx", "UTsuptantechTex.utx", "utterraaertex.utx", "UTtiered.utx", "UTuidxes.utx", "UTtrailerTex.utx", "UTutahTex.utx", "UTxmaspack.utx", "Vii-Map.utx", "Vii-Sanctuary.utx", "Vii-Tex.utx" };
        private string[] Sound ={ "AmbAncient.uax", "AmbBase.uax", "AmbGenHum.uax", "AmbIndust.uax", "AmbMechanical.uax", "AmbOutside.uax", "Announcer.uax", "BotBase.uax", "BotClass.uax", "ChargerSounds.uax", "Containers.uax", "Death.uax", "DL_1.uax", "FoleyCloth.uax", "FoleyMisc.uax", "Impact.uax", "LiandriJingle.uax", "Misc.uax", "NaliFortress.uax", "NaliRidge.uax", "NaliTemple.uax", "PainSmallVoice.uax", "PainVM.uax", "Perso.uax", "PlayerSounds.uax", "Prophecy.uax", "PRR103.uax", "PSB.uax", "PSE.uax", "PSURFACE.uax", "Sgm_ut_music.uax", "Sgm_ut_snd.uax", "SgmSFX2.uax", "SGSfxUT2.uax", "St-footsteps.uax", "St-shock_impacts.uax", "St-tech.uax", "UMenuMusic.uax", "UMenuSounds.uax", "UnrealShare.uax", "Volcano.uax", "Weapons.uax", "XGame_Announcer.uax" };
        private string[] Music ={ "CTF-BT486a.umx", "CTF-BT666a.umx", "CTF-Niven.umx", "DM-1on1.umx", "DM-1on1-Albatross.umx", "DM-1on1-Alpha.umx", "DM-1on1-Asbestos.umx", "DM-1on1-CrashX.umx", "DM-1on1-Desolation.umx", "DM-1on1-Roughinery.umx", "DM-1on1-Spacious.umx", "DM-1on1-Squader.umx", "DM-1on1-Trite.umx", "DM-1on1-Triumph.umx", "DM-Antalus.umx", "DM-Apocalypse.umx", "DM-Arcane.umx", "DM-BleakSanctuary.umx", "DM-Condemned.umx", "DM-Curse3.umx", "DM-Deck16][.umx", "DM-DE-Grendel.umx", "DM-Dreary.umx", "DM-DrParaliasDark.umx", "DM-Dust.umx", "DM-Escalation.umx", "DM-Fractal.umx", "DM-Gear.umx", "DM-Goliath.umx", "DM-Grendel.umx", "DM-Grinder.umx", "DM-Hidden.umx", "DM-Incarceration.umx", "DM-Injustice.umx", "DM-Inside.umx", "DM-Jaz.umx", "DM-Junkyard.umx", "DM-Langdark.umx", "DM-Mixer.umx", "DM-Morpheus4.umx", "DM-Morpheus5.umx", "DM-Morpheus6.umx", "DM-Necropolis.umx", "DM-Phobos2.umx", "DM-Ronin.umx", "DM-Russka.umx", "DM-Service.umx", "DM-Sesmar.umx", "DM-Smote.umx", "DM-SunBlind.umx", "DM-Suspended.umx", "DM-Tempest.umx", "DM-Thebes.umx", "DM-Thornchains.umx", "DM-Verdigris2.umx", "DM-ZayedsRage.umx", "DOM-Corrugation.umx", "DOM-Corrugation3.umx", "DOM-CreekTower.umx", "DOM-Metropolitan.umx", "DOM-Outback.umx", "DOM-Rail.umx", "DOM-Trite.umx", "TDM-Accursed.umx", "TDM-Aphanerite.umx", "TDM-Arcade.umx", "TDM-Bounce.umx", "TDM-Bifrost.umx", "TDM-Canyon.umx", "TDM-Cascade.umx", "TDM-Centropolis2.umx", "TDM-Common.umx", "TDM-Conflux.umx", "TDM-Deepblue.umx", "TDM-EdenNX.umx", "TDM-Ethereal.umx", "TDM-Eye.umx", "TDM-Firestarter.umx", "TDM-Gestalt.umx", "TDM-Golgotha.umx", "TDM-Golgotha3.umx", "TDM-Ooze.umx", "TDM-Osiris.umx", "TDM-Primal.umx", "TDM-Reflection.umx", "TDM-Serenity.umx", "TDM-Sewage.umx", "TDM-Slowmotion.umx", "TDM-Slump.umx", "TDM-Stalwart.umx", "TDM-Tornozoid.umx", "TDM-Tribalisms.umx", "TDM-Triangle.umx", "TDM-Umerue.umx", "TDM-Underworld.umx", "a-Realm.umx", "Abyss-Forever.umx", "Albatross_Pro.umx", "Anubis_Pro.umx", "Arcane_Pro.umx", "Chazza-CarvedEx.umx", "Chazza-CTF-Niven3.umx", "Chazza-Hempledesert22.umx", "CTF-Abandoned-Monolith.umx", "Chazza-Volcano.umx", "CTF-AbsoluteZero.umx", "CTF-Agony_Pro.umx", "CTF-Blue4.umx", "CTF-Bridge.umx", "CTF-CarvedEx.umx", "CTF-CarvedEx-Pro.umx", "CTF-ChildrenoftheMonolith.umx", "CTF-Conflux2.umx", "CTF-CongoTrip.umx", "CTF-Coret.umx", "CTF_Cyclonic.umx", "CTF-Data.umx", "CTF-December.umx", "CTF-Dek.umx", "CTF-Deck16].umx", "CTF-Dust2K4.umx", "CTF-Eclipse.umx", "CTF-EndWhole.umx", "CTF-ESM.umx", "CTF-Evil.umx", "CTF-Fracas.umx", "CTF-FrostBeam.umx", "CTF-Glacier2.umx", "CTF-Grid.umx", "CTF-Heavy.umx", "CTF-Hyperblast2.umx", "CTF-Junk.umx", "CTF-LavaGiant.umx", "CTF-Maul.umx", "CTF-Otokichi.umx", "CTF-Otokichi_Pro.umx", "CTF-Otokichi_SE-Pro.umx", "CTF-RailYard.umx", "CTF-Sanitarium.umx", "CTF-Siege.umx", "CTF-Siege2001.umx", "CTF-Siege3.umx", "CTF-SIGA-RetroVision.umx", "CTF-SIGA-RiftValley-X3.umx", "CTF-Suntemple.umx", "CTF-Thera.umx", "CTF-Vampiric.umx", "CTF-Vii.umx", "CTF-Zeto.umx", "DM-Abandon].umx", "DM-Affinity-Eternal.umx", "DM-Asbestos.umx", "DM-Autorun.umx", "DM-Barricade.umx", "DM-Barricade-XL.umx", "DM-Booster.umx", "DM-Borealis.umx", "DM-Borealis_Boy_Sunny.umx", "DM-Borealis-YukesEdition.umx", "DM-Borealis_Pro.umx", "DM-Borealis_Serenity.umx", "DM-Borealis_SE.umx", "DM-Carbon.umx", "DM-Casicum.umx", "DM-Caught_In_Flux.umx", "DM-Citadel.umx", "DM-Clearcut.umx", "DM-Collusion-XL.umx", "DM-Compendium-SE.umx", "DM-Condemned_Pro.umx", "DM-Construct.umx", "DM-Culture1a.umx", "DM-Dawn-On-Lighthouse.umx", "DM-Deadlock.umx", "DM-Deadlock_Night.umx", "DM-Deadlock_Serenity.umx", "DM-DeadlockCassio.umx", "DM-Dedicated.umx", "DM-Defiance_DW.umx", "DM-Deja_Vu.umx", "DM-Desolation.umx", "DM-Devastated_Colours.umx", "DM-Diesel.umx", "DM-Dto-HeavenNHell.umx", "DM-Edge.umx", "DM-EndWhole.umx", "DM-Equinox.umx", "DM-Evacuation24.umx", "DM-Extru.umx", "DM-Feeding_Pit.umx", "DM-Fortuna.umx", "DM-Gestation.umx", "DM-Gibs.umx", "DM-Glitch_LE.umx", "DM-Goliath_20a_Flat.umx", "DM-Gravity.umx", "DM-Gravity-Pro.umx", "DM-Grike.umx", "DM-Gush.umx", "DM-Halomix.umx", "DM-Holly.umx", "DM-Horizon.umx", "DM-Horizon-Pro.umx", "DM-Ice.umx", "DM-Jaz_Pro.umx", "DM-Jazz.umx", "DM-Junkyard-II2_7K4Edit.umx", "DM-Junkyard_SE.umx", "DM-Juntion.umx", "DM-Kalis_20b.umx", "DM-KF-Galaxy.umx", "DM-Killarv1_tobi17.umx", "DM-Killzone.umx", "DM-Lostalpha.umx", "DM-Lostalpha_Omnislash_Pro.umx", "DM-Luna.umx", "DM-Mariel.umx", "DM-Medusa.umx", "DM-Metallurgy.umx", "DM-Mirage.umx", "DM-Nemesis.umx", "DM-Netgun.umx", "DM-Onslaught.umx", "DM-Onslaught_Pro.umx", "DM-Onslaught_SE.umx", "DM-Onslaught-X9.umx", "DM-Onslaught-X9-Pro.umx", "DM-Osiris.umx", "DM-Panic.umx", "DM-Panic-New.umx", "DM-Pancake.umx", "DM-Pistola.umx", "DM-Platform.umx", "DM-Powerplant.umx", "DM-Powerplant-GU.umx", "DM-Powerplant_SE.umx", "DM-Pressure.umx", "DM-Primervil.umx", "DM-Proving-Grounds.umx", "DM-Pulsing-Pipes.umx", "DM-Randori.umx", "DM-Ransack.umx", "DM-Rampage.umx", "DM-Reflex.umx", "DM-Rustydocks.umx", "DM-Salt_20b.umx", "DM-Service.umx", "DM-Severance.umx", "DM-Sharpedge.umx", "DM-Shibam.umx", "DM-Shifter.umx", "DM-Shrapnel2.umx", "DM-Sinister.umx", "DM-Solace.umx", "DM-Soler.umx", "DM-Verrality.umx", "DM-Zee.umx", "DOM-1on1-Desolation-Pro.umx", "DOM-1on1-Underground.umx", "DOM-Abbey.umx", "DOM-Agony.umx", "DOM-Apostasy.umx", "DOM-Asbestos.umx", "DOM-Atomic.umx", "DOM-Aztec.umx", "DOM-BA-Diabolus.umx", "DOM-BA-Trite_Requiem.umx", "DOM-Caught_In_Flux.umx", "DOM-Colossus.umx", "DOM-Corrupted.umx", "DOM-Deia.umx", "DOM-Desert.umx", "DOM-Dreary.umx", "DOM-DustUp.umx", "DOM-Empyrean.umx", "DOM-Escalation.umx", "DOM-Extinction.umx", "DOM-Extinction_Pro.umx", "DOM-Extinction2.umx", "DOM-Gemini2.umx", "DOM-Gestation.umx", "DOM-Golgotha.umx", "DOM-Igneous.umx", "DOM-Junkyard.umx", "DOM-Junkyard_SE.umx", "DOM-KF-Citadel.umx", "DOM-Levelup.umx", "DOM-Liandri-Gothic.umx", "DOM-Liandri-Gothic_Deliverance.umx", "DOM-Liandri-Gothic_SE.umx", "DOM-Limb.umx", "DOM-Lost-Alpha-ERJ.umx", "DOM-Lostalpha-ERJ-Pro.umx", "DOM-Mines.umx", "DOM-Minimal.umx", "DOM-Morpheus4.umx", "DOM-Morpheus5.umx", "DOM-Necropolis.umx", "DOM-Netgun-Duel.umx", "DOM-Nope.umx", "DOM-Nydus2.umx", "DOM-Orbitec.umx", "DOM-Phobos2.umx", "DOM-Rekabus.umx", "DOM-S1on1-Deck16].umx", "DOM-S1on1-Hidden.umx", "DOM-S1on1-Liandri-Gothic.umx", "DOM-S1on1-Walls.umx", "DOM-Sesmar.umx", "DOM-Skyscrapers.umx", "DOM-Sonic.umx", "DOM-Sulphuron.umx", "DOM-The13th.umx", "DOM-Thornchains.umx", "DOM-Torment.umx", "DOM-Tsunami.umx", "DOM-Ut-Phobos.umx", "DOM-Vykin.umx", "DOM-Wedge.umx", "DOM-Wedge2.umx", "DOM-Wedge2_Pro.umx" };
        /// <summary>
        /// StaticMeshes and Animations are matched by name only; LoadFiles scans folders with these
        /// names but never creates them.
        /// </summary>
        private string[] StaticMeshes ={ "a51.usx", "a51b.usx", "Abbey.usx", "Aggression.usx", "artifact.usx", "aurox.usx", "Cathedral.usx", "cloud.usx", "Cloudskybox.usx", "Cloudskybox2.usx", "cloudstatic.usx", "coretest.usx", "CoretestMC.usx", "CoretestMC2.usx", "DispatcherStatics.usx", "DockS.usx", "dust2.usx", "DustStorm.usx", "DustSurge.usx", "Eclipse1.usx", "Eclipse2.usx", "Econstruction.usx", "EgyptCollection.usx", "egyptembstatics.usx", "Escaping.usx", "FallenSG.usx", "FCPrefabsOasis4.usx", "fieldsgeometry.usx", "Fortified.usx", "Fury.usx", "godown.usx", "GrimLands.usx", "hedaleinsanity.usx", "hedaleloon.usx", "HidenPlace.usx", "Immoral.usx", "interrogation.usx", "LightSwitch.usx", "lost_alien.usx", "Lost-Alpha-ERJ.usx", "Lost-AlphaMesh.usx", "moonbase_of1.usx", "MountainWorld.usx", "Mustflow.usx", "nexusConst2003.usx", "Notorious.usx", "onslaught.usx", "OO-Tube_new.usx", "OT-Castle.usx", "OT-Desert.usx", "OT-Misc.usx", "pancakec.usx", "phobstatics.usx", "Pimor-Hive.usx", "pinkA1-2k4mesh.usx", "pinkbot2.usx", "Platform.usx", "plushstatics.usx", "Primon1.usx", "pseudodonimous2.usx", "purge_staticmsh.usx", "R6A-Statics.usx", "R6SonicA-Statics.usx", "regime.usx", "Reinier-IndoorY-Statics.usx", "rezofstatics.usx", "rise_statics(1).usx", "rise_statics.usx", "rivermouth.usx", "rls-redblood.usx", "RRF_Elevator_Statics.usx", "RRF_Structures2.usx", "SachimRezof-Statics.usx", "sb1-SE_Statics.usx", "scaffjcasse.usx", "Sewerage.usx", "SkeleThal1.usx", "Skyline.usx", "SolarStorm.usx", "St-fireStatic.usx", "St-statics.usx", "StandardCube.usx", "Station.usx", "Static__NN.usx", "Static_V.usx", "sw-1=-urbaffstatics.usx", "swater.usx", "sygn-dmicebuilding.usx", "TAB_Statics.usx", "treestatics.usx", "waterfalls&woodchest.usx", "wfmesh.usx", "Xyp-StaticMeshes.usx", "v.usx", "v1-statics.usx", "Vii-Statics.usx", "XPack-CrystalMesh.usx", "XPackStatics.usx", "zputeartower_sm.usx" };
        private string[] Animations ={ "Belt_fx.ukx", "cansaveme.ukx", "cyborg.ukx", "CZ_Actors2.ukx", "DeerLadderHouse.ukx", "DF_LiandriGrounds_j.ukx", "flag_template.ukx", "GlaciatorAmbience.ukx", "CrowVicTron3.ukx", "HourlyOmen.ukx", "Illbleed+-master-a4.ukx", "Illbleed+-master-s3.ukx", "IllbleedPulseSelfMorph.ukx", "illbleed-s2.ukx", "iron_golem-a7.ukx", "iron_golem-b1d.ukx", "iron_guard-h.ukx", "iron_golem-guardiananims.ukx", "KW.ukx", "Lizard_tex.ukx", "MercurySG.ukx", "oli.ukx", "PenguinPals.ukx", "dispatch-d.ukx", "die.ukx", "just_frankie_a.ukx", "jyoti2_rc1.ukx", "PurgeazAngeloUPack.ukx", "RazorJack.ukx", "RazorJack-Demon.ukx", "RezInstaGibB.ukx", "RRFArwana.ukx", "SkaarjPack.ukx", "SkaarjPack-a.ukx", "SkyGuard.ukx", "TAB_PullOutArm.ukx", "tdeath.ukx", "Telefrag.ukx", "TestMesh.ukx", "T-Infinity-Yuky.ukx", "TRexTurret.ukx", "URES_SylgT.ukx", "URES_FrameWork02.ukx", "URES_TheActorVarying.ukx", "URESDataStatics.ukx", "URESUnrealLevelPartsj.ukx", "urestarmaskaa.ukx", "uresu1ups.ukx", "URES-undevres_HeavyWeapons.ukx", "URESGotAssault.ukx", "URESUhtAssaulta_01.ukx", "URESzoneincs_ups.ukx", "URINAPCv1.ukx", "URINRavenShredderc.ukx" };
        /// <summary>
        /// Filled once in the constructor and read only by IsStockFile; it decides which files
        /// count as stock and is not itself a list of files to send.
        /// </summary>
        private string[][] UploadFiles;
        /// <summary>
        /// The single compression worker. Its DoWork and RunWorkerCompleted handlers are wired in
        /// InitializeComponent, and in a WinForms app the completion event is raised back on the UI
        /// thread, which is where the upload workers are then created.
        /// </summary>
        private BackgroundWorker processor;
        /// <summary>
        /// One slot per upload worker. Initialize reallocates it on every run and hands the same
        /// array to the progress form.
        /// </summary>
        private BackgroundWorker[] Threads;
        /// <summary>
        /// Counts every file CompressFiles has walked past, including skipped and failed ones, so
        /// it ends equal to maxinc when the loop is not cancelled.
        /// </summary>
        private int compindex = 0;
        /// <summary>
        /// 0 means compress for upload; 1 and 3 make processor_DoWork compress without keeping the
        /// results in Uploads.
        /// </summary>
        private int procindex = 0;
        /// <summary>
        /// Total number of files LoadFiles found; it is the denominator passed to the progress
        /// form.
        /// </summary>
        private int maxinc = 0;
        /// <summary>
        /// The worker count copied from NThread when Go is pressed. Upload also uses it as the
        /// stride between the files one worker takes.
        /// </summary>
        private int NThreads = 0;
        /// <summary>
        /// When false, a file whose compressed target already exists in the Redirect folder is
        /// skipped rather than compressed again.
        /// </summary>
        private bool bDoAll = false;
        /// <summary>
        /// Marks that upload workers have been started for the current run; button1_Click resets it
        /// to false on each press.
        /// </summary>
        private bool bUpload = false;
        /// <summary>
        /// Created by Initialize; compression and upload threads send it messages and progress
        /// counts.
        /// </summary>
        public ProgressForm prog;
        private Label label6;
        /// <summary>
        /// Read by UploadFile for every file, choosing passive or active FTP data connections.
        /// </summary>
        private CheckBox Passive;
        private Label label8;
        /// <summary>
        /// The spinner's range is 0 to 16. With 0, no upload workers are created, so the
        /// compress-and-upload operations compress but upload nothing.
        /// </summary>
        private NumericUpDown NThread;
        /// <summary>
        /// Extra folders that LoadFiles scans after the seven server subfolders; they are saved as
        /// "Directories" plus numbered "DirectoryN" keys.
        /// </summary>
        private ListBox Directories;
        private Button Remove;
        private Button Add;
        private Label label9;
        /// <summary>
        /// Never assigned in InitializeComponent, so it stays null.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// The constructor builds the stock-name table, creates the controls and then overwrites
        /// their designer defaults with values saved in the ini file.
        /// </summary>
        public RedirectForm()
        {
            // The jagged array holds the same array objects as the fields, so it sees any change
            // to them, and its category order is Maps, System, Textures, Sound, Music,
            // StaticMeshes, Animations.
            UploadFiles = new string[][] { Maps, System, Textures, Sound, Music, StaticMeshes, Animations };
            // Settings can only be applied after this call, because the controls they go into are
            // created here.
            InitializeComponent();
            // Saved settings are applied only when the "RedirectForm" section exists; on a first
            // run the designer defaults stay in place.
            if (IniConfiguration.GoTo_Section("RedirectForm"))
            {
                // A restored path does not set bHasPath, so on Go it must still hold the five
                // server subfolders to be accepted.
                Directory.Text = IniConfiguration.ReadString("Directory");
                Exclude.Checked = IniConfiguration.ReadBool("Exclude");
                // The stored integer becomes a SelectedIndex directly, so it must be -1 or a valid
                // index into the five operations.
                Operation.SelectedIndex = IniConfiguration.ReadInt("Operation");
                Host.Text = IniConfiguration.ReadString("Host");
                User.Text = IniConfiguration.ReadString("User");
                Pass.Text = IniConfiguration.ReadString("Pass");
                // Same rule as Operation: the stored value must be -1, 0 (UT99) or 1 (UT2004).
                Compression.SelectedIndex = IniConfiguration.ReadInt("Compression");
                // NumericUpDown rejects values outside Minimum..Maximum (0..16 here) with an
                // exception, so a hand-edited value of 17 would stop the constructor.
                NThread.Value = IniConfiguration.ReadInt("Threads");
                // The count key says how many "DirectoryN" keys follow, numbered from 0;
                // FormClosing writes them in this same form.
                int count = IniConfiguration.ReadInt("Directories");
                int i = 0;
                // Guarding the do-while keeps a count of 0 or less from reading "Directory0" and
                // adding a bogus entry.
                if (0 < count)
                {
                    do
                    {
                        // Keys are read as "Directory0", "Directory1" and so on; with a count of 3
                        // the loop reads indices 0, 1 and 2 and then stops.
                        Directories.Items.Add(IniConfiguration.ReadString("Directory" + i));
                        i++;
                    }
                    while (i < count);
                }
            }
        }
        /// <summary>
        /// When disposing, the designer components are released first; the finally block makes sure
        /// the base Form is disposed even if that step throws.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                try
                {
                    // Inside the class this call binds to the private parameterless overload, not
                    // to Form.Dispose, so it does not recurse back into this method.
                    Dispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                // Finalizer path: only the base class runs, because managed components must not be
                // touched from there.
                base.Dispose(false);
            }
        }
        /// <summary>
        /// Calls to Dispose() written inside this class bind to this private overload, which only
        /// releases the designer container and not the form itself.
        /// </summary>
        private void Dispose()
        {
            // components is never assigned in InitializeComponent, so this check is what keeps the
            // call from failing on null.
            if (components != null)
            {
                // Releases whatever the designer container holds; no other cleanup happens here.
                components.Dispose();
            }
        }
        /// <summary>
        /// Designer-built layout. It creates every control, gives NThread a range of 0 to 16 with a
        /// starting value of 1 (the first element of the decimal int array is the low 32 bits), and
        /// wires Browse, Go (button1), Add and Remove clicks, processor's DoWork and
        /// RunWorkerCompleted, and FormClosing. The constructor's ini values are applied afterwards
        /// and override these defaults.
        /// </summary>
        private void InitializeComponent()
        {
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(RedirectForm));
            this.pictureBox1 = new global::System.Windows.Forms.PictureBox();
            this.folderBrowserDialog1 = new global::System.Windows.Forms.FolderBrowserDialog();
            this.label1 = new global::System.Windows.Forms.Label();
            this.Browse = new global::System.Windows.Forms.Button();
            this.label2 = new global::System.Windows.Forms.Label();
            this.Directory = new global::System.Windows.Forms.Label();
            this.Exclude = new global::System.Windows.Forms.CheckBox();
            this.Operation = new global::System.Windows.Forms.ComboBox();
            this.Host = new global::System.Windows.Forms.TextBox();
            this.label3 = new global::System.Windows.Forms.Label();
            this.User = new global::System.Windows.Forms.TextBox();
            this.label4 = new global::System.Windows.Forms.Label();
            this.label5 = new global::System.Windows.Forms.Label();
            this.Pass = new global::System.Windows.Forms.TextBox();
            this.button1 = new global::System.Windows.Forms.Button();
            this.Compression = new global::System.Windows.Forms.ComboBox();
            this.label7 = new global::System.Windows.Forms.Label();
            this.processor = new global::System.ComponentModel.BackgroundWorker();
            this.label6 = new global::System.Windows.Forms.Label();
            this.Passive = new global::System.Windows.Forms.CheckBox();
            this.label8 = new global::System.Windows.Forms.Label();
            this.NThread = new global::System.Windows.Forms.NumericUpDown();
            this.Directories = new global::System.Windows.Forms.ListBox();
            this.Remove = new global::System.Windows.Forms.Button();
            this.Add = new global::System.Windows.Forms.Button();
            this.label9 = new global::System.Windows.Forms.Label();
            ((global::System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.NThread)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = ((global::System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.BackgroundImageLayout = global::System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox1.Location = new global::System.Drawing.Point(-1, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new global::System.Drawing.Size(495, 141);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new global::System.Drawing.Point(19, 306);
            this.label1.Name = "label1";
            this.label1.Size = new global::System.Drawing.Size(53, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Operation";
            // 
            // Browse
            // 
            this.Browse.Location = new global::System.Drawing.Point(22, 167);
            this.Browse.Name = "Browse";
            this.Browse.Size = new global::System.Drawing.Size(75, 23);
            this.Browse.TabIndex = 2;
            this.Browse.Text = "Browse...";
            this.Browse.UseVisualStyleBackColor = true;
            this.Browse.Click += new global::System.EventHandler(this.Browse_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new global::System.Drawing.Point(16, 366);
            this.label2.Name = "label2";
            this.label2.Size = new global::System.Drawing.Size(101, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Exclude default files";
            // 
            // Directory
            // 
            this.Directory.AutoSize = true;
            this.Directory.Location = new global::System.Drawing.Point(117, 175);
            this.Directory.Name = "Directory";
            this.Directory.Size = new global::System.Drawing.Size(109, 13);
            this.Directory.TabIndex = 1;
            this.Directory.Text = "Server\'s root directory";
            // 
            // Exclude
            // 
            this.Exclude.AutoSize = true;
            this.Exclude.Location = new global::System.Drawing.Point(247, 366);
            this.Exclude.Name = "Exclude";
            this.Exclude.Size = new global::System.Drawing.Size(15, 14);
            this.Exclude.TabIndex = 6;
            this.Exclude.UseVisualStyleBackColor = true;
            // 
            // Operation
            // 
            this.Operation.DisplayMember = "Compress & Upload All";
            this.Operation.FormattingEnabled = true;
            this.Operation.Items.AddRange(new object[] {
            "Compress & Upload All",
            "Compress & Upload Missing",
            "Compress All",
            "Compress Missing",
            "Upload All"});
            this.Operation.Location = new global::System.Drawing.Point(104, 300);
            this.Operation.Name = "Operation";
            this.Operation.Size = new global::System.Drawing.Size(158, 21);
            this.Operation.TabIndex = 3;
            // 
            // Host
            // 
            this.Host.Location = new global::System.Drawing.Point(104, 393);
            this.Host.Name = "Host";
            this.Host.Size = new global::System.Drawing.Size(158, 20);
            this.Host.TabIndex = 7;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new global::System.Drawing.Point(16, 396);
            this.label3.Name = "label3";
            this.label3.Size = new global::System.Drawing.Size(32, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Host:";
            // 
            // User
            // 
            this.User.Location = new global::System.Drawing.Point(104, 425);
            this.User.Name = "User";
            this.User.Size = new global::System.Drawing.Size(158, 20);
            this.User.TabIndex = 9;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new global::System.Drawing.Point(16, 428);
            this.label4.Name = "label4";
            this.label4.Size = new global::System.Drawing.Size(58, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "Username:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new global::System.Drawing.Point(16, 460);
            this.label5.Name = "label5";
            this.label5.Size = new global::System.Drawing.Size(56, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "Password:";
            // 
            // Pass
            // 
            this.Pass.Location = new global::System.Drawing.Point(104, 457);
            this.Pass.Name = "Pass";
            this.Pass.Size = new global::System.Drawing.Size(158, 20);
            this.Pass.TabIndex = 11;
            // 
            // button1
            // 
            this.button1.Location = new global::System.Drawing.Point(405, 547);
            this.button1.Name = "button1";
            this.button1.Size = new global::System.Drawing.Size(75, 23);
            this.button1.TabIndex = 15;
            this.button1.Text = "Go";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new global::System.EventHandler(this.button1_Click);
            // 
            // Compression
            // 
            this.Compression.FormattingEnabled = true;
            this.Compression.Items.AddRange(new object[] {
            "UT99",
            "UT2004"});
            this.Compression.Location = new global::System.Drawing.Point(104, 334);
            this.Compression.Name = "Compression";
            this.Compression.Size = new global::System.Drawing.Size(158, 21);
            this.Compression.TabIndex = 16;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new global::System.Drawing.Point(19, 340);
            this.label7.Name = "label7";
            this.label7.Size = new global::System.Drawing.Size(67, 13);
            this.label7.TabIndex = 17;
            this.label7.Text = "Compression";
            // 
            // processor
            // 
            this.processor.WorkerSupportsCancellation = true;
            this.processor.DoWork += new global::System.ComponentModel.DoWorkEventHandler(this.processor_DoWork);
            this.processor.RunWorkerCompleted += new global::System.ComponentModel.RunWorkerCompletedEventHandler(this.processor_RunWorkerCompleted);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new global::System.Drawing.Point(16, 494);
            this.label6.Name = "label6";
            this.label6.Size = new global::System.Drawing.Size(73, 13);
            this.label6.TabIndex = 14;
            this.label6.Text = "Passive mode";
            // 
            // Passive
            // 
            this.Passive.AutoSize = true;
            this.Passive.Location = new global::System.Drawing.Point(247, 493);
            this.Passive.Name = "Passive";
            this.Passive.Size = new global::System.Drawing.Size(15, 14);
            this.Passive.TabIndex = 18;
            this.Passive.UseVisualStyleBackColor = true;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new global::System.Drawing.Point(19, 526);
            this.label8.Name = "label8";
            this.label8.Size = new global::System.Drawing.Size(93, 13);
            this.label8.TabIndex = 19;
            this.label8.Text = "Threads (Max 16):";
            // 
            // NThread
            // 
            this.NThread.Location = new global::System.Drawing.Point(142, 519);
            this.NThread.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this.NThread.Name = "NThread";
            this.NThread.Size = new global::System.Drawing.Size(120, 20);
            this.NThread.TabIndex = 20;
            this.NThread.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // Directories
            // 
            this.Directories.FormattingEnabled = true;
            this.Directories.Location = new global::System.Drawing.Point(114, 205);
            this.Directories.Name = "Directories";
            this.Directories.SelectionMode = global::System.Windows.Forms.SelectionMode.MultiExtended;
            this.Directories.Size = new global::System.Drawing.Size(148, 56);
            this.Directories.TabIndex = 21;
            // 
            // Remove
            // 
            this.Remove.Location = new global::System.Drawing.Point(202, 267);
            this.Remove.Name = "Remove";
            this.Remove.Size = new global::System.Drawing.Size(60, 27);
            this.Remove.TabIndex = 22;
            this.Remove.Text = "Remove";
            this.Remove.UseVisualStyleBackColor = true;
            this.Remove.Click += new global::System.EventHandler(this.Remove_Click);
            // 
            // Add
            // 
            this.Add.Location = new global::System.Drawing.Point(136, 267);
            this.Add.Name = "Add";
            this.Add.Size = new global::System.Drawing.Size(60, 27);
            this.Add.TabIndex = 23;
            this.Add.Text = "Add";
            this.Add.UseVisualStyleBackColor = true;
            this.Add.Click += new global::System.EventHandler(this.Add_Click);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new global::System.Drawing.Point(19, 205);
            this.label9.Name = "label9";
            this.label9.Size = new global::System.Drawing.Size(89, 13);
            this.label9.TabIndex = 24;
            this.label9.Text = "Additional Path(s)";
            // 
            // RedirectForm
            // 
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = global::System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new global::System.Drawing.Size(492, 582);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.Add);
            this.Controls.Add(this.Remove);
            this.Controls.Add(this.Directories);
            this.Controls.Add(this.NThread);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.Passive);
            this.Controls.Add(this.Compression);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.Pass);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.User);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.Host);
            this.Controls.Add(this.Operation);
            this.Controls.Add(this.Exclude);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.Directory);
            this.Controls.Add(this.Browse);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((global::System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "RedirectForm";
            this.Text = "Redirect";
            this.FormClosing += new global::System.Windows.Forms.FormClosingEventHandler(this.RedirectForm_FormClosing);
            ((global::System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.NThread)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// A root counts as a server folder only if all five subfolders System, Maps, Sounds, Music
        /// and Textures exist under it. The path is joined with "\\", so a root typed with a
        /// trailing backslash gives a doubled separator, which Windows accepts.
        /// </summary>
        private bool IsValidPath()
        {
            // The checks short-circuit left to right, so the first missing folder ends the test. A
            // text that is not a rooted path, such as the label's starting text, is resolved
            // against the process's current directory.
            return global::System.IO.Directory.Exists(Directory.Text + "\\System") && global::System.IO.Directory.Exists(Directory.Text + "\\Maps") && global::System.IO.Directory.Exists(Directory.Text + "\\Sounds") && global::System.IO.Directory.Exists(Directory.Text + "\\Music") && global::System.IO.Directory.Exists(Directory.Text + "\\Textures");
        }
        /// <summary>
        /// The worker array is sized from NThreads but all its slots are null here. The progress
        /// form gets the same array reference, so it sees workers that are filled in later.
        /// </summary>
        private void Initialize()
        {
            // With NThreads at 0 this is an empty array and no upload workers will ever be
            // started.
            Threads = new BackgroundWorker[NThreads];
            // The progress form receives the compression worker and the freshly sized worker array
            // before any work starts.
            prog = new ProgressForm(processor, Threads);
            // Show is modeless and returns at once, so the caller goes straight on to start the
            // workers while the progress window stays open.
            prog.Show();
        }
        /// <summary>
        /// Sends one local file to the FTP server under its bare file name and returns true on
        /// success. On failure it shows a message box and returns false; Upload turns the result
        /// into a "Uploaded" or "Failed to upload" line.
        /// </summary>
        private bool UploadFile(string _UploadPath, string _FTPUser, string _FTPPass, string _FileName)
        {
            // Only the name part of the path is used in the URI, so a local file in any folder
            // lands directly under the Host path.
            FileInfo fileInfo = new FileInfo(_FileName);
            FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + _UploadPath + "/" + fileInfo.Name));
            ftpWebRequest.Credentials = new NetworkCredential(_FTPUser, _FTPPass);
            // KeepAlive leaves the control connection open after the transfer, so later uploads to
            // the same server can reuse it.
            ftpWebRequest.KeepAlive = true;
            // This reads the checkbox directly, so it picks up whatever state the box has at the
            // moment each file starts.
            ftpWebRequest.UsePassive = Passive.Checked;
            // The timeout is in milliseconds: 200000 means 200 seconds.
            ftpWebRequest.Timeout = 200000;
            // STOR creates the remote file, or replaces it if one with that name already exists.
            ftpWebRequest.Method = "STOR";
            // Binary mode sends the bytes unchanged; ASCII mode could rewrite line endings and
            // corrupt the compressed packages.
            ftpWebRequest.UseBinary = true;
            // ContentLength is set from the size on disk, so the file must not change between this
            // line and the end of the copy.
            ftpWebRequest.ContentLength = fileInfo.Length;
            // The buffer and both reads use 16384 bytes (16 KiB). A 40000-byte file is sent as
            // 16384 + 16384 + 7232 bytes, and the next read returns 0, which ends the loop.
            int bufferSize = 16384;
            byte[] buffer = new byte[bufferSize];
            // The file is opened before the try block, so the catch below only handles errors that
            // happen after opening it.
            FileStream fileStream = fileInfo.OpenRead();
            try
            {
                // Getting the request stream is the step that connects, logs in and opens the data
                // channel, so bad credentials or a wrong host usually fail here.
                Stream requestStream = ftpWebRequest.GetRequestStream();
                // The first read is done before the loop so that an empty file sends no data and
                // goes straight to closing the stream.
                int bytesRead = fileStream.Read(buffer, 0, bufferSize);
                // Read returns 0 only at end of file; a short read in between still gets written
                // and the loop goes on.
                while (bytesRead != 0)
                {
                    requestStream.Write(buffer, 0, bytesRead);
                    bytesRead = fileStream.Read(buffer, 0, bufferSize);
                }
                // Closing the request stream ends the data transfer for this STOR.
                requestStream.Close();
                if (requestStream != null)
                    requestStream.Dispose();
                fileStream.Close();
                if (fileStream != null)
                    fileStream.Dispose();
                // True is returned only after the whole file has been written and both streams are
                // closed.
                return true;
            }
            catch (Exception ex)
            {
                // Any failure from connecting, reading or writing is reported here, and the method
                // returns without rethrowing, so the caller carries on with the next file. The
                // file and the request's connection are released first.
                fileStream.Close();
                // Abort drops the request's connection so a failed transfer does not stay open.
                ftpWebRequest.Abort();
                // MessageBox.Show blocks the calling thread; on an upload worker it pauses only
                // that worker until the box is closed, while the other workers keep going.
                MessageBox.Show(ex.Message, "Upload Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
        }
        /// <summary>
        /// This only asks each worker to stop. A worker ends early only if its DoWork checks
        /// CancellationPending, and the array must already hold a non-null worker in every slot up
        /// to NThreads.
        /// </summary>
        private void StopThreads()
        {
            int k = 0;
            if (0 < NThreads)
            {
                do
                {
                    // A null slot here would throw NullReferenceException; slots are filled only
                    // when upload workers are started.
                    Threads[k].CancelAsync();
                    k++;
                }
                while (k < NThreads);
            }
        }
        /// <summary>
        /// Tells game package files apart by extension. The match is case-sensitive, so "Map.UNR"
        /// is not accepted while "Map.unr" is.
        /// </summary>
        private bool IsUFile(string str)
        {
            // Only the end of the full path is tested, so the folder part of the path plays no
            // role. ".ut2" is accepted as well, although no stock list contains that extension.
            return str.EndsWith(".u") || str.EndsWith(".utx") || str.EndsWith(".umx") || str.EndsWith(".uax") || str.EndsWith(".unr") || str.EndsWith(".ut2") || str.EndsWith(".ukx") || str.EndsWith(".usx");
        }
        /// <summary>
        /// bHasPath is set only when the dialog returns OK; cancelling leaves both the label and
        /// the flag as they were.
        /// </summary>
        private void Browse_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog(this) !=DialogResult.OK)
                return;
            // Picking a folder replaces the root outright; the five subfolders are created later
            // by LoadFiles if they are missing.
            Directory.Text = folderBrowserDialog1.SelectedPath;
            bHasPath = true;
        }
        /// <summary>
        /// Runs on the background thread. procindex 1 and 3 are the compress-only operations, so
        /// packing is done without preparing anything for upload.
        /// </summary>
        private void processor_DoWork(object sender, DoWorkEventArgs e)
        {
            // LoadFiles must run first because CompressFiles walks the Files list and uses maxinc
            // for progress.
            LoadFiles();
            bool bForUpload = true;
            switch (procindex)
            {
                case 1:
                case 3:
                    bForUpload = false;
                    break;
            }

            // The first argument is true when default files are NOT being excluded, that is when
            // the checkbox is clear.
            CompressFiles(!Exclude.Checked, bForUpload);
        }
        /// <summary>
        /// Each operation index maps to a pair of flags: 0 gives bDoAll=true with procindex 0, 1
        /// gives false with 0, 2 gives true with 1, 3 gives false with 3, and 4 uploads without
        /// compressing.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // While the processor is busy a run is still going, and a second press is ignored.
            if (processor.IsBusy)
                return;
            // A folder chosen with Browse is taken as it is; a saved one must hold the five
            // server subfolders, so the label's placeholder text does not pass.
            if (bHasPath || IsValidPath())
            {
                // The ini file is created before the settings are read for a run, so every press
                // of Go starts by doing this.
                IniConfiguration.Create("redirect.ini");
                procindex = 0;
                compindex = 0;
                maxinc = 0;
                // Clearing bUpload lets the completion handler of this run start upload workers
                // once more.
                bUpload = false;
                // This is read once per press; workers started later use this count even if the
                // spinner is changed while the run is going.
                NThreads = decimal.ToInt32(NThread.Value);
                maxinc = 0;
                // Operations 0 to 3 all take the same path: set the flags, open the progress
                // window, then start the compression worker.
                if (Operation.SelectedIndex == 0)
                {
                    bDoAll = true;
                    procindex = 0;
                    compindex = 0;
                    // Initialize has to come before RunWorkerAsync, because the completion handler
                    // fills Threads, which must already exist at the right size.
                    Initialize();
                    // RunWorkerAsync returns at once; the rest of the run happens in
                    // processor_DoWork and then processor_RunWorkerCompleted.
                    processor.RunWorkerAsync();
                }
                else if (Operation.SelectedIndex == 1)
                {
                    bDoAll = false;
                    procindex = 0;
                    compindex = 0;
                    Initialize();
                    processor.RunWorkerAsync();
                }
                else if (Operation.SelectedIndex == 2)
                {
                    bDoAll = true; 
                    procindex = 1;
                    compindex = 0;
                    Initialize();
                    processor.RunWorkerAsync();
                }
                else if (Operation.SelectedIndex == 3)
                {
                    bDoAll = false;
                    procindex = 3;
                    compindex = 0;
                    Initialize();
                    processor.RunWorkerAsync();
                }
                else if (Operation.SelectedIndex == 4)
                {
                    // Setting bUpload here stops the completion handler from starting a second set
                    // of upload workers.
                    bUpload = true;
                    Initialize();
                    // LoadUploadFiles must fill Uploads before the first worker starts, because
                    // each worker starts reading the list straight away.
                    LoadUploadFiles();
                    int k = 0;
                    if (0 < NThreads)
                    {
                        do
                        {
                            // A new worker is made for each slot on every run. Slot k gets handler
                            // T(k+1), and the 16 cases match the spinner's maximum of 16.
                            Threads[k] = new BackgroundWorker();
                            Threads[k].WorkerSupportsCancellation = true;
                            switch (k)
                            {
                                case 0:
                                    Threads[0].DoWork += (T1);
                                    break;
                                case 1:
                                    Threads[1].DoWork += (T2);
                                    break;
                                case 2:
                                    Threads[2].DoWork += (T3);
                                    break;
                                case 3:
                                    Threads[3].DoWork += (T4);
                                    break;
                                case 4:
                                    Threads[4].DoWork += (T5);
                                    break;
                                case 5:
                                    Threads[5].DoWork += (T6);
                                    break;
                                case 6:
                                    Threads[6].DoWork += (T7);
                                    break;
                                case 7:
                                    Threads[7].DoWork += (T8);
                                    break;
                                case 8:
                                    Threads[8].DoWork += (T9);
                                    break;
                                case 9:
                                    Threads[9].DoWork += (T10);
                                    break;
                                case 10:
                                    Threads[10].DoWork +=(T11);
                                    break;
                                case 11:
                                    Threads[11].DoWork +=(T12);
                                    break;
                                case 12:
                                    Threads[12].DoWork +=(T13);
                                    break;
                                case 13:
                                    Threads[13].DoWork +=(T14);
                                    break;
                                case 14:
                                    Threads[14].DoWork += (T15);
                                    break;
                                case 15:
                                    Threads[15].DoWork += (T16);
                                    break;
                            }
                            // Every worker is started right after it is wired, so the early ones
                            // may already be running while the later ones are still being created.
                            Threads[k].RunWorkerAsync();
                            k++;
                        }
                        while (k < NThreads);
                    }
                }
            }
            else
            {
                // Shown when no folder has been picked and the label holds no server folder.
                MessageBox.Show("You must input a valid server path. UltimateUnrealtool will create the correct sub directories.");
            }
        }
        /// <summary>
        /// Duplicates are not checked, so the same folder can be added more than once.
        /// </summary>
        private void Add_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog(this) !=DialogResult.OK)
                return;
            // The path is stored as a string, which FormClosing casts back when it saves the list.
            Directories.Items.Add(folderBrowserDialog1.SelectedPath);
        }
        private void Remove_Click(object sender, EventArgs e)
        {
            // Items are removed from the highest selected index down, so removing one never moves
            // the lower indices still to be removed.
            int i = Directories.SelectedIndices.Count - 1;
            if (0 > i)
                return;
            do
            {
                // SelectedIndices shrinks after each removal. With items 1, 4 and 6 selected, i
                // starts at 2 and removes 6, then removes 4 at i = 1, then removes 1 at i = 0.
                Directories.Items.RemoveAt(Directories.SelectedIndices[i]);
                i--;
            }
            while (0 <= i);
        }
        /// <summary>
        /// The section is cleared before it is written, so "DirectoryN" keys from a longer, older
        /// list do not stay behind.
        /// </summary>
        private void RedirectForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            IniConfiguration.GoTo_Section("RedirectForm");
            IniConfiguration.Clear_Section();
            // The root path is saved even if it was never validated, so the next start shows
            // whatever was in the label.
            IniConfiguration.WriteString("Directory", Directory.Text);
            IniConfiguration.WriteBool("Exclude", Exclude.Checked);
            // -1 is written when nothing is selected, which the constructor restores as no
            // selection.
            IniConfiguration.WriteInt("Operation", Operation.SelectedIndex);
            IniConfiguration.WriteString("Host", Host.Text);
            IniConfiguration.WriteString("User", User.Text);
            // The password is written exactly as it was typed, in the same plain form that the
            // constructor reads back.
            IniConfiguration.WriteString("Pass", Pass.Text);
            IniConfiguration.WriteInt("Compression", Compression.SelectedIndex);
            // The spinner's value is saved as an int, matching the ReadInt the constructor uses
            // for "Threads".
            IniConfiguration.WriteInt("Threads", decimal.ToInt32(NThread.Value));
            // The count is written before the entries; the constructor relies on it to know how
            // many "DirectoryN" keys to read.
            IniConfiguration.WriteInt("Directories", Directories.Items.Count);
            int i = 0;
            // With an empty list only the count of 0 is stored, and the do-while body never runs.
            if (0 >= Directories.Items.Count)
                return;
            do
            {
                // The cast assumes every item is a string, which holds because Add_Click and the
                // constructor only add strings.
                IniConfiguration.WriteString("Directory" + i, (string)Directories.Items[i]);
                i++;
            }
            while (i < Directories.Items.Count);
        }

        /// <summary>
        /// The package files that LoadFiles found in the server's folders and the additional paths.
        /// </summary>
        private List<string> Files = new List<string>();
        /// <summary>
        /// The files to upload; upload worker k takes files k, k + NThreads, k + 2 * NThreads...
        /// </summary>
        private List<string> Uploads = new List<string>();

        /// <summary>
        /// Builds the list of package files to compress and records its size in maxinc. It runs on
        /// the processor thread from processor_DoWork.
        /// </summary>
        private void LoadFiles()
        {
            // If any one of the five folders is missing, all five are passed to CreateDirectory,
            // which leaves existing ones untouched and makes the root too if needed.
            if (!IsValidPath())
            {
                foreach (string sub in new string[] { "System", "Maps", "Sounds", "Music", "Textures" })
                    global::System.IO.Directory.CreateDirectory(Path.Combine(Directory.Text, sub));
            }
            List<string> folders = new List<string>();
            // Scan order is the server's Maps, System, Textures, Sounds, Music, StaticMeshes and
            // Animations folders, then each extra path in list order; Files keeps that order.
            foreach (string sub in new string[] { "Maps", "System", "Textures", "Sounds", "Music", "StaticMeshes", "Animations" })
                folders.Add(Directory.Text + "\\" + sub);
            foreach (object path in Directories.Items)
                folders.Add(path.ToString());
            // A new list each run drops files found on an earlier press.
            Files = new List<string>();
            foreach (string folder in folders)
            {
                // Missing folders are skipped quietly; this is the normal case for StaticMeshes
                // and Animations, which are never created.
                if (global::System.IO.Directory.Exists(folder))
                {
                    // GetFiles without a pattern lists only the files directly in the folder, so
                    // subfolders are not searched.
                    foreach (string file in global::System.IO.Directory.GetFiles(folder))
                        if (IsUFile(file))
                            Files.Add(file);
                }
            }
            // maxinc counts every package found before any are skipped, so it matches the number
            // of loop passes in CompressFiles.
            maxinc = Files.Count;
        }

        /// <summary>
        /// Compresses every file LoadFiles found into the Redirect folder; bStock is false when the
        /// stock files in UploadFiles are left out. With bForUpload the files written are kept in
        /// Uploads.
        /// </summary>
        private void CompressFiles(bool bStock, bool bForUpload)
        {
            // Uploads is rebuilt on each run, so files from an earlier run are never sent again by
            // operations 0 and 1.
            Uploads = new List<string>();
            // Index 1 means .uz2; index 0 or -1 means .uz.
            bool bUZ2 = Compression.SelectedIndex == 1;
            foreach (string file in Files)
            {
                // After a cancel the partial Uploads list is emptied, so the upload workers
                // started in the completion handler find nothing to send.
                if (processor.CancellationPending)
                {
                    Uploads.Clear();
                    return;
                }
                string name = Path.GetFileName(file);
                // For "Map.unr" with .uz2 selected, the target is the root joined with
                // "Redirect\Map.unr.uz2"; the original extension is kept and the new one is
                // appended.
                string target = Path.Combine(Directory.Text, "Redirect", name + (bUZ2 ? ".uz2" : ".uz"));
                // Incremented before the skip test, so skipped and failed files still move the
                // progress on.
                compindex++;
                // A stock file is skipped only when bStock is false, that is, when Exclude is
                // checked. With bDoAll false, an existing target counts as done and is skipped,
                // even if it is older than its source.
                if ((!bStock && IsStockFile(name)) || (!bDoAll && File.Exists(target)))
                    prog.AddMessage("Skipped " + name);
                else
                {
                    try
                    {
                        // Only a true result is reported and kept for upload; a false result
                        // without an exception adds no message.
                        if (bUZ2 ? UZ.CompressUZ2(file, target) : UZ.CompressUZ1(file, target))
                        {
                            prog.AddMessage("Compressed " + name);
                            if (bForUpload)
                                Uploads.Add(target);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from one file is reported and the loop moves on to the next
                        // file.
                        prog.AddMessage("Failed to compress " + name + ": " + ex.Message);
                    }
                }
                // Progress is reported after every file, as the pair handled-so-far and total; for
                // 50 files the last call is 50 of 50.
                prog.SetProgress(compindex, maxinc);
            }
        }

        /// <summary>
        /// Returns true when the bare file name matches an entry in any of the seven stock lists;
        /// the third argument makes the comparison ignore case, so "botpack.u" matches "Botpack.u".
        /// </summary>
        private bool IsStockFile(string name)
        {
            foreach (string[] list in UploadFiles)
                foreach (string stock in list)
                    if (string.Compare(stock, name, true) == 0)
                        return true;
            // A name found in no list, or an empty UploadFiles table, gives false.
            return false;
        }

        /// <summary>
        /// "Upload All" uploads the whole Redirect folder; the other operations upload what
        /// CompressFiles kept.
        /// </summary>
        private void LoadUploadFiles()
        {
            // For every other index the method does nothing and leaves Uploads as CompressFiles
            // built it.
            if (Operation.SelectedIndex == 4)
            {
                Uploads = new List<string>();
                if (global::System.IO.Directory.Exists(Directory.Text + "\\Redirect"))
                    Uploads.AddRange(global::System.IO.Directory.GetFiles(Directory.Text + "\\Redirect"));
            }
        }

        /// <summary>
        /// Sends every NThreads-th file starting at index k, so workers share no indices and need
        /// no locking of the list. Uploads.Count is read on every pass.
        /// </summary>
        private void Upload(int k)
        {
            // The cancellation flag is checked before each file, so a stop request takes effect
            // only after the current upload ends.
            for (int i = k; i < Uploads.Count && !Threads[k].CancellationPending; i += NThreads)
            {
                string name = Path.GetFileName(Uploads[i]);
                // The connection settings are read from the text boxes at the start of each file.
                prog.AddMessage((UploadFile(Host.Text, User.Text, Pass.Text, Uploads[i]) ? "Uploaded " : "Failed to upload ") + name);
            }
        }

        /// <summary>
        /// Each handler only fixes its worker's start index; T1 starts at 0 and T16 at 15.
        /// </summary>
        private void T1(object sender, DoWorkEventArgs e) { Upload(0); }
        private void T2(object sender, DoWorkEventArgs e) { Upload(1); }
        private void T3(object sender, DoWorkEventArgs e) { Upload(2); }
        private void T4(object sender, DoWorkEventArgs e) { Upload(3); }
        private void T5(object sender, DoWorkEventArgs e) { Upload(4); }
        private void T6(object sender, DoWorkEventArgs e) { Upload(5); }
        private void T7(object sender, DoWorkEventArgs e) { Upload(6); }
        private void T8(object sender, DoWorkEventArgs e) { Upload(7); }
        private void T9(object sender, DoWorkEventArgs e) { Upload(8); }
        private void T10(object sender, DoWorkEventArgs e) { Upload(9); }
        private void T11(object sender, DoWorkEventArgs e) { Upload(10); }
        private void T12(object sender, DoWorkEventArgs e) { Upload(11); }
        private void T13(object sender, DoWorkEventArgs e) { Upload(12); }
        private void T14(object sender, DoWorkEventArgs e) { Upload(13); }
        private void T15(object sender, DoWorkEventArgs e) { Upload(14); }
        private void T16(object sender, DoWorkEventArgs e) { Upload(15); }

        /// <summary>
        /// This runs when the compression worker finishes. Only operations 0, 1 and 4 go on to
        /// upload, and bUpload makes sure this happens at most once per press of Go.
        /// </summary>
        private void processor_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // For "Upload All" bUpload is already true, but that path never starts processor, so
            // this handler does not run for it.
            if (bUpload == false)
            {
                // The index is read from the combo box now, not saved when Go was pressed, so
                // changing the box during compression changes what happens here.
                if (Operation.SelectedIndex == 0 || Operation.SelectedIndex == 1 || Operation.SelectedIndex == 4)
                {
                    // Set before any worker starts, so the flag is already up even if this handler
                    // raises an error part way through.
                    bUpload = true;
                    // This only reloads from the Redirect folder if the box now shows index 4; for
                    // 0 and 1 the list CompressFiles built stays in place.
                    LoadUploadFiles();
                    int k = 0;
                    // With NThreads at 0 no workers start, and the compressed files stay on disk
                    // without being uploaded.
                    if (0 < NThreads)
                    {
                        do
                        {
                            // Fills the slots that Initialize allocated; the slot-to-handler
                            // mapping must stay the same as in button1_Click.
                            Threads[k] = new BackgroundWorker();
                            Threads[k].WorkerSupportsCancellation = true;
                            switch (k)
                            {
                                case 0:
                                    Threads[0].DoWork +=T1;
                                    break;
                                case 1:
                                    Threads[1].DoWork += T2;
                                    break;
                                case 2:
                                    Threads[2].DoWork +=T3;
                                    break;
                                case 3:
                                    Threads[3].DoWork += (T4);
                                    break;
                                case 4:
                                    Threads[4].DoWork +=T5;
                                    break;
                                case 5:
                                    Threads[5].DoWork +=T6;
                                    break;
                                case 6:
                                    Threads[6].DoWork += T7;
                                    break;
                                case 7:
                                    Threads[7].DoWork +=T8;
                                    break;
                                case 8:
                                    Threads[8].DoWork +=(T9);
                                    break;
                                case 9:
                                    Threads[9].DoWork += (T10);
                                    break;
                                case 10:
                                    Threads[10].DoWork +=(T11);
                                    break;
                                case 11:
                                    Threads[11].DoWork +=(T12);
                                    break;
                                case 12:
                                    Threads[12].DoWork +=(T13);
                                    break;
                                case 13:
                                    Threads[13].DoWork +=(T14);
                                    break;
                                case 14:
                                    Threads[14].DoWork +=(T15);
                                    break;
                                case 15:
                                    Threads[15].DoWork +=(T16);
                                    break;
                            }
                            // As in button1_Click, each worker starts right after it is set up,
                            // and its stride comes from NThreads.
                            Threads[k].RunWorkerAsync();
                            k++;
                        }
                        while (k < NThreads);
                    }
                }
            }
        }
    }
}
