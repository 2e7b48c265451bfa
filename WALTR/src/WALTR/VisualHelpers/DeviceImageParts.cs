/*
 * Chooses a device mockup image, a screenshot image and a pair of integer margins for a device
 * type and model, and packs them into one DeviceImageParts object. The static lookup first
 * branches on the device type and then switches on the model inside that branch, so a model is
 * only matched against the cases of its own type's branch. Every case builds a new instance
 * through the constructor, which turns the two path strings into Uri values. Each branch ends in a
 * default case, and a device type outside the three tested ones gets the same result as the iPhone
 * default.
 */
using Activation;
using System;
using WALTR;
using WALTR.Enums;

namespace WALTR.VisualHelpers
{
	/// <summary>
	/// Holds a mockup Uri, a screenshot Uri and two integer margins. Instances come from
	/// GetDeviceImageParts or from direct construction, and all four properties can still be set
	/// afterwards.
	/// </summary>
	public class DeviceImageParts
	{
		/// <summary>
		/// Stores the margins as given and converts each path string on its own. A path that cannot
		/// be parsed leaves only its own property unset, so the other Uri and the margins are still
		/// filled in.
		/// </summary>
		public DeviceImageParts(int marginLeft, int marginTop, string mockupPath, string screenshotPath)
		{
			// No range check is made, so zero or negative margins are stored unchanged.
			MarginLeft = marginLeft;
			MarginTop = marginTop;
			if (Uri.TryCreate(mockupPath, UriKind.RelativeOrAbsolute, out Uri mockupUri))
			{
				Mockup = mockupUri;
			}
			// Parsed separately from the mockup path, so a failure here leaves Screenshot at its
			// default of null while Mockup may still be set.
			if (Uri.TryCreate(screenshotPath, UriKind.RelativeOrAbsolute, out Uri screenshotUri))
			{
				Screenshot = screenshotUri;
			}
		}

		/// <summary>
		/// Left margin exactly as passed in; across the cases of GetDeviceImageParts it ranges from
		/// 21 to 234.
		/// </summary>
		public int MarginLeft { get; set; }

		/// <summary>
		/// Top margin exactly as passed in; across the cases of GetDeviceImageParts it ranges from
		/// 56 to 264.
		/// </summary>
		public int MarginTop { get; set; }

		/// <summary>
		/// Null when the constructor could not parse the mockup path; every case in
		/// GetDeviceImageParts passes a pack URI string here.
		/// </summary>
		public Uri Mockup { get; set; }

		/// <summary>
		/// Null when the constructor could not parse the screenshot path; otherwise the Uri built
		/// from the second path argument.
		/// </summary>
		public Uri Screenshot { get; set; }

		/// <summary>
		/// Works in two levels: deviceClassType picks one of three switch statements, and
		/// deviceModelType picks a case inside it. A mismatched pair, such as IosDeviceType.iPad
		/// with IosDeviceModel.M68AP, therefore lands on the iPad default and yields pro_3_11.png
		/// with margins 95 and 99. In every case of the file, a given mockup file always comes with
		/// the same margin pair. Each call returns a new object, so callers may change its
		/// properties without affecting later lookups.
		/// </summary>
		public static DeviceImageParts GetDeviceImageParts(IosDeviceType deviceClassType, IosDeviceModel deviceModelType)
		{
			// iPod branch. All of its cases except the first group share margins 58 and 230 and
			// differ only in the mockup and screenshot file names.
			if (deviceClassType == IosDeviceType.iPodTouch)
			{
				// C# rejects two case labels with the same constant value, so a model added to
				// this switch or the others must have an underlying enum value distinct from the
				// ones already listed in that switch.
				switch (deviceModelType)
				{
					// Three stacked labels share one return. This is the only iPod case with
					// margins 21 and 116: a call with IosDeviceType.iPodTouch and
					// IosDeviceModel.C55AP yields 1_black.png and ios1_320x480.jpg.
					case IosDeviceModel.HwModelN45:
					case IosDeviceModel.C55AP:
					case IosDeviceModel.N72AP:
						return new DeviceImageParts(21, 116, "pack://application:,,,/Images/Devices/iPodTouch/1_black.png", "pack://application:,,,/Images/Devices/iPodTouch/ios1_320x480.jpg");
					// N18AP and N81AP differ only in the mockup file, 4_black.png versus
					// 4_white.png, and share ios6_640x960.jpg.
					case IosDeviceModel.N18AP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/4_black.png", "pack://application:,,,/Images/Devices/iPodTouch/ios6_640x960.jpg");
					case IosDeviceModel.N81AP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/4_white.png", "pack://application:,,,/Images/Devices/iPodTouch/ios6_640x960.jpg");
					// Models with 5_*.png mockups keep the same margins. The screenshot name
					// varies among ios8, ios12 and ios13 variants of 640x1136, so each model's
					// case decides both the frame file and the screenshot file.
					case IosDeviceModel.N78AP:
					case IosDeviceModel.N78SAP:
					case IosDeviceModel.N78aAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_gray.png", "pack://application:,,,/Images/Devices/iPodTouch/ios8_640x1136.jpg");
					case IosDeviceModel.N78SeeAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_gray.png", "pack://application:,,,/Images/Devices/iPodTouch/ios12_640x1136.jpg");
					case IosDeviceModel.Imeg5AP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_gray.png", "pack://application:,,,/Images/Devices/iPodTouch/ios13_640x1136.jpg");
					case IosDeviceModel.N78BAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_silver.png", "pack://application:,,,/Images/Devices/iPodTouch/ios8_640x1136.jpg");
					case IosDeviceModel.N78BeeAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_silver.png", "pack://application:,,,/Images/Devices/iPodTouch/ios12_640x1136.jpg");
					// The Imeg5_ members pair each 5_*.png colour file with the ios13 screenshot,
					// while the matching N78 members above use ios8 or ios12.
					case IosDeviceModel.Imeg5_silverAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_silver.png", "pack://application:,,,/Images/Devices/iPodTouch/ios13_640x1136.jpg");
					case IosDeviceModel.N78aeeAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_gold.png", "pack://application:,,,/Images/Devices/iPodTouch/ios12_640x1136.jpg");
					case IosDeviceModel.Imeg5_goldAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_gold.png", "pack://application:,,,/Images/Devices/iPodTouch/ios13_640x1136.jpg");
					case IosDeviceModel.N78CAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_red.png", "pack://application:,,,/Images/Devices/iPodTouch/ios8_640x1136.jpg");
					case IosDeviceModel.N78CeeAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_red.png", "pack://application:,,,/Images/Devices/iPodTouch/ios12_640x1136.jpg");
					case IosDeviceModel.Imeg5_redAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_red.png", "pack://application:,,,/Images/Devices/iPodTouch/ios13_640x1136.jpg");
					case IosDeviceModel.N78DAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_pink.png", "pack://application:,,,/Images/Devices/iPodTouch/ios8_640x1136.jpg");
					case IosDeviceModel.N78DeeAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_pink.png", "pack://application:,,,/Images/Devices/iPodTouch/ios12_640x1136.jpg");
					case IosDeviceModel.Imeg5_pinkAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_pink.png", "pack://application:,,,/Images/Devices/iPodTouch/ios13_640x1136.jpg");
					// N78DDAP is the only model mapped to 5_yellow.png, and it comes only with the
					// ios8 screenshot.
					case IosDeviceModel.N78DDAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_yellow.png", "pack://application:,,,/Images/Devices/iPodTouch/ios8_640x1136.jpg");
					case IosDeviceModel.N78EAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_blue.png", "pack://application:,,,/Images/Devices/iPodTouch/ios8_640x1136.jpg");
					case IosDeviceModel.N78EeeAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_blue.png", "pack://application:,,,/Images/Devices/iPodTouch/ios12_640x1136.jpg");
					case IosDeviceModel.Imeg5_blueAP:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_blue.png", "pack://application:,,,/Images/Devices/iPodTouch/ios13_640x1136.jpg");
					// Any unlisted model, including a model that belongs to another family, gets
					// 5_gray.png with ios13_640x1136.jpg and margins 58 and 230. These are the
					// same values as the Imeg5AP case.
					default:
						return new DeviceImageParts(58, 230, "pack://application:,,,/Images/Devices/iPodTouch/5_gray.png", "pack://application:,,,/Images/Devices/iPodTouch/ios13_640x1136.jpg");
				}
			}
			else if (deviceClassType == IosDeviceType.iPad)
			{
				// In the iPad branch, the margins follow the mockup family: the mini_1 files use
				// 51 and 132, mini_2 uses 102 and 264, mini_3 uses 100 and 246, and 2_*.png uses
				// 117 and 132. A new case with an existing mockup file keeps the pairing
				// consistent if it copies that file's margins.
				switch (deviceModelType)
				{
					case IosDeviceModel.N48AP:
						return new DeviceImageParts(51, 132, "pack://application:,,,/Images/Devices/iPad/mini_1_black.png", "pack://application:,,,/Images/Devices/iPad/ios8_768x1024.jpg");
					case IosDeviceModel.N49AP:
						return new DeviceImageParts(51, 132, "pack://application:,,,/Images/Devices/iPad/mini_1_white.png", "pack://application:,,,/Images/Devices/iPad/ios8_768x1024.jpg");
					case IosDeviceModel.N51AP:
						return new DeviceImageParts(102, 264, "pack://application:,,,/Images/Devices/iPad/mini_2_black.png", "pack://application:,,,/Images/Devices/iPad/ios8_1536x2048.jpg");
					case IosDeviceModel.N52AP:
						return new DeviceImageParts(102, 264, "pack://application:,,,/Images/Devices/iPad/mini_2_white.png", "pack://application:,,,/Images/Devices/iPad/ios8_1536x2048.jpg");
					// J85AP gets the ios8 screenshot, while J85mAP and J86mAP use the same
					// mini_3_gray.png mockup with the ios13 screenshot. The frame and the
					// screenshot are therefore chosen independently for each model.
					case IosDeviceModel.J85AP:
						return new DeviceImageParts(100, 246, "pack://application:,,,/Images/Devices/iPad/mini_3_gray.png", "pack://application:,,,/Images/Devices/iPad/ios8_1536x2048.jpg");
					case IosDeviceModel.J85mAP:
					case IosDeviceModel.J86mAP:
						return new DeviceImageParts(100, 246, "pack://application:,,,/Images/Devices/iPad/mini_3_gray.png", "pack://application:,,,/Images/Devices/iPad/ios13_1536x2048.jpg");
					case IosDeviceModel.J86AP:
						return new DeviceImageParts(100, 246, "pack://application:,,,/Images/Devices/iPad/mini_3_silver.png", "pack://application:,,,/Images/Devices/iPad/ios8_1536x2048.jpg");
					case IosDeviceModel.J87mAP:
					case IosDeviceModel.J88mAP:
						return new DeviceImageParts(100, 246, "pack://application:,,,/Images/Devices/iPad/mini_3_silver.png", "pack://application:,,,/Images/Devices/iPad/ios13_1536x2048.jpg");
					case IosDeviceModel.J87AP:
						return new DeviceImageParts(100, 246, "pack://application:,,,/Images/Devices/iPad/mini_3_gold.png", "pack://application:,,,/Images/Devices/iPad/ios8_1536x2048.jpg");
					case IosDeviceModel.J88mcAP:
					case IosDeviceModel.J88mbAP:
						return new DeviceImageParts(100, 246, "pack://application:,,,/Images/Devices/iPad/mini_3_gold.png", "pack://application:,,,/Images/Devices/iPad/ios13_1536x2048.jpg");
					// K93AP and K93aAP have separate case blocks that currently return identical
					// values. Either block can be changed without affecting the other.
					case IosDeviceModel.K93AP:
						return new DeviceImageParts(117, 132, "pack://application:,,,/Images/Devices/iPad/2_black.png", "pack://application:,,,/Images/Devices/iPad/ios5_768x1024.jpg");
					case IosDeviceModel.K93aAP:
						return new DeviceImageParts(117, 132, "pack://application:,,,/Images/Devices/iPad/2_black.png", "pack://application:,,,/Images/Devices/iPad/ios5_768x1024.jpg");
					case IosDeviceModel.K94AP:
						return new DeviceImageParts(117, 132, "pack://application:,,,/Images/Devices/iPad/2_white.png", "pack://application:,,,/Images/Devices/iPad/ios5_768x1024.jpg");
					case IosDeviceModel.J81AP:
					case IosDeviceModel.J82AP:
						return new DeviceImageParts(234, 264, "pack://application:,,,/Images/Devices/iPad/4_black.png", "pack://application:,,,/Images/Devices/iPad/ios8_1536x2048.jpg");
					case IosDeviceModel.J83AP:
					case IosDeviceModel.J84AP:
						return new DeviceImageParts(234, 264, "pack://application:,,,/Images/Devices/iPad/4_white.png", "pack://application:,,,/Images/Devices/iPad/ios8_1536x2048.jpg");
					// Paired labels, such as J307AP with J308AP, share one return. Each pro_1
					// colour appears again further down with a different screenshot for other
					// models.
					case IosDeviceModel.J307AP:
					case IosDeviceModel.J308AP:
						return new DeviceImageParts(110, 232, "pack://application:,,,/Images/Devices/iPad/pro_1_gray.png", "pack://application:,,,/Images/Devices/iPad/ios13_1536x2048.jpg");
					case IosDeviceModel.J305AP:
					case IosDeviceModel.J306AP:
						return new DeviceImageParts(110, 232, "pack://application:,,,/Images/Devices/iPad/pro_1_silver.png", "pack://application:,,,/Images/Devices/iPad/ios13_1536x2048.jpg");
					case IosDeviceModel.J303AP:
					case IosDeviceModel.J304AP:
						return new DeviceImageParts(110, 232, "pack://application:,,,/Images/Devices/iPad/pro_1_gold.png", "pack://application:,,,/Images/Devices/iPad/ios13_1536x2048.jpg");
					// The 7_*.png mockups use margins 116 and 245 with ios13_1620x2160.jpg, and
					// only the colour part of the file name changes between the three cases.
					case IosDeviceModel.J171AP:
						return new DeviceImageParts(116, 245, "pack://application:,,,/Images/Devices/iPad/7_gray.png", "pack://application:,,,/Images/Devices/iPad/ios13_1620x2160.jpg");
					case IosDeviceModel.J181AP:
						return new DeviceImageParts(116, 245, "pack://application:,,,/Images/Devices/iPad/7_silver.png", "pack://application:,,,/Images/Devices/iPad/ios13_1620x2160.jpg");
					case IosDeviceModel.J191AP:
						return new DeviceImageParts(116, 245, "pack://application:,,,/Images/Devices/iPad/7_gold.png", "pack://application:,,,/Images/Devices/iPad/ios13_1620x2160.jpg");
					// J98aAP and J127AP both give pro_1_gray.png with ios10_1536x2048.jpg. J98AP
					// further down gives the same mockup and margins with the ios13 screenshot
					// instead.
					case IosDeviceModel.J98aAP:
						return new DeviceImageParts(110, 232, "pack://application:,,,/Images/Devices/iPad/pro_1_gray.png", "pack://application:,,,/Images/Devices/iPad/ios10_1536x2048.jpg");
					case IosDeviceModel.J100AP:
						return new DeviceImageParts(110, 232, "pack://application:,,,/Images/Devices/iPad/pro_1_silver.png", "pack://application:,,,/Images/Devices/iPad/ios10_1536x2048.jpg");
					case IosDeviceModel.J127AP:
						return new DeviceImageParts(110, 232, "pack://application:,,,/Images/Devices/iPad/pro_1_gray.png", "pack://application:,,,/Images/Devices/iPad/ios10_1536x2048.jpg");
					case IosDeviceModel.J120AP:
						return new DeviceImageParts(110, 232, "pack://application:,,,/Images/Devices/iPad/pro_1_silver.png", "pack://application:,,,/Images/Devices/iPad/ios10_1536x2048.jpg");
					case IosDeviceModel.J117AP:
						return new DeviceImageParts(110, 232, "pack://application:,,,/Images/Devices/iPad/pro_1_gold.png", "pack://application:,,,/Images/Devices/iPad/ios10_1536x2048.jpg");
					// The air_3 mockups use margins 119 and 252 and share ios13_1668x2224.jpg, the
					// same screenshot as the pro_2_10.5 cases below, which use different margins.
					case IosDeviceModel.J217AP:
						return new DeviceImageParts(119, 252, "pack://application:,,,/Images/Devices/iPad/air_3_gray.png", "pack://application:,,,/Images/Devices/iPad/ios13_1668x2224.jpg");
					case IosDeviceModel.J220AP:
						return new DeviceImageParts(119, 252, "pack://application:,,,/Images/Devices/iPad/air_3_silver.png", "pack://application:,,,/Images/Devices/iPad/ios13_1668x2224.jpg");
					case IosDeviceModel.J207AP:
						return new DeviceImageParts(119, 252, "pack://application:,,,/Images/Devices/iPad/air_3_gold.png", "pack://application:,,,/Images/Devices/iPad/ios13_1668x2224.jpg");
					case IosDeviceModel.J98AP:
						return new DeviceImageParts(110, 232, "pack://application:,,,/Images/Devices/iPad/pro_1_gray.png", "pack://application:,,,/Images/Devices/iPad/ios13_1536x2048.jpg");
					case IosDeviceModel.J97AP:
						return new DeviceImageParts(110, 232, "pack://application:,,,/Images/Devices/iPad/pro_1_silver.png", "pack://application:,,,/Images/Devices/iPad/ios13_1536x2048.jpg");
					case IosDeviceModel.J96AP:
						return new DeviceImageParts(110, 232, "pack://application:,,,/Images/Devices/iPad/pro_1_gold.png", "pack://application:,,,/Images/Devices/iPad/ios13_1536x2048.jpg");
					// J207bAP and J207bAP1 differ only by a suffix, yet they map to different
					// mockups and margins: pro_1_rose.png with 110 and 232 versus
					// pro_2_10.5_rose.png with 76 and 193. Case matching uses each enum value
					// exactly.
					case IosDeviceModel.J207bAP:
						return new DeviceImageParts(110, 232, "pack://application:,,,/Images/Devices/iPad/pro_1_rose.png", "pack://application:,,,/Images/Devices/iPad/ios13_1536x2048.jpg");
					case IosDeviceModel.J207AP1:
						return new DeviceImageParts(76, 193, "pack://application:,,,/Images/Devices/iPad/pro_2_10.5_gray.png", "pack://application:,,,/Images/Devices/iPad/ios13_1668x2224.jpg");
					case IosDeviceModel.J207BAP1:
						return new DeviceImageParts(76, 193, "pack://application:,,,/Images/Devices/iPad/pro_2_10.5_silver.png", "pack://application:,,,/Images/Devices/iPad/ios13_1668x2224.jpg");
					case IosDeviceModel.J207aAP1:
						return new DeviceImageParts(76, 193, "pack://application:,,,/Images/Devices/iPad/pro_2_10.5_gold.png", "pack://application:,,,/Images/Devices/iPad/ios13_1668x2224.jpg");
					case IosDeviceModel.J207bAP1:
						return new DeviceImageParts(76, 193, "pack://application:,,,/Images/Devices/iPad/pro_2_10.5_rose.png", "pack://application:,,,/Images/Devices/iPad/ios13_1668x2224.jpg");
					// Each pro_2_12.9 colour is shared by two stacked labels, all with margins 123
					// and 224 and ios13_2048x2732.jpg.
					case IosDeviceModel.J407AP:
					case IosDeviceModel.J408AP:
						return new DeviceImageParts(123, 224, "pack://application:,,,/Images/Devices/iPad/pro_2_12.9_gray.png", "pack://application:,,,/Images/Devices/iPad/ios13_2048x2732.jpg");
					case IosDeviceModel.J405AP:
					case IosDeviceModel.J406AP:
						return new DeviceImageParts(123, 224, "pack://application:,,,/Images/Devices/iPad/pro_2_12.9_silver.png", "pack://application:,,,/Images/Devices/iPad/ios13_2048x2732.jpg");
					case IosDeviceModel.J403AP:
					case IosDeviceModel.J404AP:
						return new DeviceImageParts(123, 224, "pack://application:,,,/Images/Devices/iPad/pro_2_12.9_gold.png", "pack://application:,,,/Images/Devices/iPad/ios13_2048x2732.jpg");
					case IosDeviceModel.J320AP:
					case IosDeviceModel.J321AP:
						return new DeviceImageParts(95, 99, "pack://application:,,,/Images/Devices/iPad/pro_3_11.png", "pack://application:,,,/Images/Devices/iPad/ios13_1668x2388.jpg");
					// The 12.9 variant uses a left margin of 96 against 95 for the 11 variant, and
					// both use a top margin of 99.
					case IosDeviceModel.J322AP:
					case IosDeviceModel.J323AP:
						return new DeviceImageParts(96, 99, "pack://application:,,,/Images/Devices/iPad/pro_3_12.9.png", "pack://application:,,,/Images/Devices/iPad/ios13_2048x2732.jpg");
					// Unlisted iPad models reuse the J320AP result: pro_3_11.png,
					// ios13_1668x2388.jpg and margins 95 and 99.
					default:
						return new DeviceImageParts(95, 99, "pack://application:,,,/Images/Devices/iPad/pro_3_11.png", "pack://application:,,,/Images/Devices/iPad/ios13_1668x2388.jpg");
				}
			}
			else if (deviceClassType == IosDeviceType.iPhone)
			{
				// In the iPhone branch, many models collapse onto one mockup through stacked
				// labels. The 7_*.png group has up to eight labels per colour, all with margins 60
				// and 220 and ios12_750x1334.jpg.
				switch (deviceModelType)
				{
					// M68AP is the only case that uses 2g_original.png, with margins 29 and 123.
					// The 3g case next to it shares ios1_320x480.jpg but uses 27 and 121.
					case IosDeviceModel.M68AP:
						return new DeviceImageParts(29, 123, "pack://application:,,,/Images/Devices/iPhone/2g_original.png", "pack://application:,,,/Images/Devices/iPhone/ios1_320x480.jpg");
					case IosDeviceModel.N13AP:
					case IosDeviceModel.N90AP:
						return new DeviceImageParts(27, 121, "pack://application:,,,/Images/Devices/iPhone/3g_black.png", "pack://application:,,,/Images/Devices/iPhone/ios1_320x480.jpg");
					case IosDeviceModel.N82AP:
					case IosDeviceModel.N88AP:
						return new DeviceImageParts(62, 264, "pack://application:,,,/Images/Devices/iPhone/4_black.png", "pack://application:,,,/Images/Devices/iPhone/ios6_640x960.jpg");
					case IosDeviceModel.N90BAP:
					case IosDeviceModel.N92AP:
						return new DeviceImageParts(62, 264, "pack://application:,,,/Images/Devices/iPhone/4_white.png", "pack://application:,,,/Images/Devices/iPhone/ios6_640x960.jpg");
					case IosDeviceModel.N41AP:
						return new DeviceImageParts(65, 237, "pack://application:,,,/Images/Devices/iPhone/5_black.png", "pack://application:,,,/Images/Devices/iPhone/ios8_640x1136.jpg");
					case IosDeviceModel.N42AP:
						return new DeviceImageParts(65, 237, "pack://application:,,,/Images/Devices/iPhone/5_white.png", "pack://application:,,,/Images/Devices/iPhone/ios8_640x1136.jpg");
					// N48AP1 to N48AP5 each pick a differently named 5c mockup, all with margins
					// 65 and 237 and the ios8 screenshot.
					case IosDeviceModel.N48AP1:
						return new DeviceImageParts(65, 237, "pack://application:,,,/Images/Devices/iPhone/5c_white.png", "pack://application:,,,/Images/Devices/iPhone/ios8_640x1136.jpg");
					case IosDeviceModel.N48AP2:
						return new DeviceImageParts(65, 237, "pack://application:,,,/Images/Devices/iPhone/5c_pink.png", "pack://application:,,,/Images/Devices/iPhone/ios8_640x1136.jpg");
					case IosDeviceModel.N48AP3:
						return new DeviceImageParts(65, 237, "pack://application:,,,/Images/Devices/iPhone/5c_yellow.png", "pack://application:,,,/Images/Devices/iPhone/ios8_640x1136.jpg");
					case IosDeviceModel.N48AP4:
						return new DeviceImageParts(65, 237, "pack://application:,,,/Images/Devices/iPhone/5c_blue.png", "pack://application:,,,/Images/Devices/iPhone/ios8_640x1136.jpg");
					case IosDeviceModel.N48AP5:
						return new DeviceImageParts(65, 237, "pack://application:,,,/Images/Devices/iPhone/5c_green.png", "pack://application:,,,/Images/Devices/iPhone/ios8_640x1136.jpg");
					// Each 5s colour is shared by an N42AP2 member and an N51AP2 member with the
					// same letter suffix, for example N42AP2A and N51AP2A for 5s_gray.png.
					case IosDeviceModel.N42AP2A:
					case IosDeviceModel.N51AP2A:
						return new DeviceImageParts(65, 237, "pack://application:,,,/Images/Devices/iPhone/5s_gray.png", "pack://application:,,,/Images/Devices/iPhone/ios12_640x1136.jpg");
					case IosDeviceModel.N42AP2B:
					case IosDeviceModel.N51AP2B:
						return new DeviceImageParts(65, 237, "pack://application:,,,/Images/Devices/iPhone/5s_silver.png", "pack://application:,,,/Images/Devices/iPhone/ios12_640x1136.jpg");
					case IosDeviceModel.N42AP2C:
					case IosDeviceModel.N51AP2C:
						return new DeviceImageParts(65, 237, "pack://application:,,,/Images/Devices/iPhone/5s_gold.png", "pack://application:,,,/Images/Devices/iPhone/ios12_640x1136.jpg");
					case IosDeviceModel.N51BAP2A:
						return new DeviceImageParts(65, 237, "pack://application:,,,/Images/Devices/iPhone/5s_rose.png", "pack://application:,,,/Images/Devices/iPhone/ios12_640x1136.jpg");
					case IosDeviceModel.D10AP1A:
					case IosDeviceModel.D101AP1A:
					case IosDeviceModel.D101AP3A:
					case IosDeviceModel.D11AP1A:
					case IosDeviceModel.D16AP1A:
					case IosDeviceModel.D22AP1A:
					case IosDeviceModel.D22cAP1A:
					case IosDeviceModel.D221AP1A:
						return new DeviceImageParts(60, 220, "pack://application:,,,/Images/Devices/iPhone/7_black.png", "pack://application:,,,/Images/Devices/iPhone/ios12_750x1334.jpg");
					case IosDeviceModel.D10AP1B:
					case IosDeviceModel.D101AP1B:
					case IosDeviceModel.D101AP3B:
					case IosDeviceModel.D11AP1B:
					case IosDeviceModel.D16AP1B:
					case IosDeviceModel.D22AP1B:
					case IosDeviceModel.D22cAP1B:
					case IosDeviceModel.D221AP1B:
						return new DeviceImageParts(60, 220, "pack://application:,,,/Images/Devices/iPhone/7_silver.png", "pack://application:,,,/Images/Devices/iPhone/ios12_750x1334.jpg");
					case IosDeviceModel.D10AP1C:
					case IosDeviceModel.D101AP1C:
					case IosDeviceModel.D101AP3C:
					case IosDeviceModel.D11AP1C:
					case IosDeviceModel.D20AP1C:
					case IosDeviceModel.D21AP1C:
					case IosDeviceModel.D22AP1C:
					case IosDeviceModel.D321AP1C:
						return new DeviceImageParts(60, 220, "pack://application:,,,/Images/Devices/iPhone/7_gold.png", "pack://application:,,,/Images/Devices/iPhone/ios12_750x1334.jpg");
					// D16AP1C, D22cAP1C and D221AP1C go to 7_rose.png, not to 7_gold.png with the
					// other AP1C members listed just above. The letter suffix alone therefore does
					// not decide the mockup.
					case IosDeviceModel.D16AP1C:
					case IosDeviceModel.D22cAP1C:
					case IosDeviceModel.D221AP1C:
					case IosDeviceModel.D5aAP1A:
						return new DeviceImageParts(60, 220, "pack://application:,,,/Images/Devices/iPhone/7_rose.png", "pack://application:,,,/Images/Devices/iPhone/ios12_750x1334.jpg");
					case IosDeviceModel.D20AP2A:
					case IosDeviceModel.D21AP2A:
					case IosDeviceModel.D5aAP1B:
					case IosDeviceModel.D5aAP1C:
						return new DeviceImageParts(60, 220, "pack://application:,,,/Images/Devices/iPhone/7_red.png", "pack://application:,,,/Images/Devices/iPhone/ios12_750x1334.jpg");
					case IosDeviceModel.D101AP2A:
					case IosDeviceModel.D22ap:
						return new DeviceImageParts(60, 220, "pack://application:,,,/Images/Devices/iPhone/7_jet.png", "pack://application:,,,/Images/Devices/iPhone/ios12_750x1334.jpg");
					// The xr_*.png cases share margins 60 and 56 and ios13_828x1792.jpg, so only
					// the mockup file changes between them.
					case IosDeviceModel.N84AP:
					case IosDeviceModel.N84GAP:
						return new DeviceImageParts(60, 56, "pack://application:,,,/Images/Devices/iPhone/xr_black.png", "pack://application:,,,/Images/Devices/iPhone/ios13_828x1792.jpg");
					case IosDeviceModel.N84GAP1:
						return new DeviceImageParts(60, 56, "pack://application:,,,/Images/Devices/iPhone/xr_blue.png", "pack://application:,,,/Images/Devices/iPhone/ios13_828x1792.jpg");
					case IosDeviceModel.N84AP2:
						return new DeviceImageParts(60, 56, "pack://application:,,,/Images/Devices/iPhone/xr_coral.png", "pack://application:,,,/Images/Devices/iPhone/ios13_828x1792.jpg");
					case IosDeviceModel.N84AP3:
					case IosDeviceModel.N84bAP:
						return new DeviceImageParts(60, 56, "pack://application:,,,/Images/Devices/iPhone/xr_red.png", "pack://application:,,,/Images/Devices/iPhone/ios13_828x1792.jpg");
					case IosDeviceModel.N84AP4:
					case IosDeviceModel.N84bAP1:
						return new DeviceImageParts(60, 56, "pack://application:,,,/Images/Devices/iPhone/xr_yellow.png", "pack://application:,,,/Images/Devices/iPhone/ios13_828x1792.jpg");
					case IosDeviceModel.N84AP5:
					case IosDeviceModel.N84GAP3:
						return new DeviceImageParts(60, 56, "pack://application:,,,/Images/Devices/iPhone/xr_white.png", "pack://application:,,,/Images/Devices/iPhone/ios13_828x1792.jpg");
					case IosDeviceModel.N84bAP4:
						return new DeviceImageParts(60, 56, "pack://application:,,,/Images/Devices/iPhone/xr_purple.png", "pack://application:,,,/Images/Devices/iPhone/ios13_828x1792.jpg");
					case IosDeviceModel.N84bAP2:
						return new DeviceImageParts(60, 56, "pack://application:,,,/Images/Devices/iPhone/xr_green.png", "pack://application:,,,/Images/Devices/iPhone/ios13_828x1792.jpg");
					// D79AP, D79AP1 and D79AP3 are separate cases that all return the same
					// 11_gray_pro.png result.
					case IosDeviceModel.D79AP:
						return new DeviceImageParts(88, 79, "pack://application:,,,/Images/Devices/iPhone/11_gray_pro.png", "pack://application:,,,/Images/Devices/iPhone/ios13_1125x2436.jpg");
					case IosDeviceModel.D79AP1:
						return new DeviceImageParts(88, 79, "pack://application:,,,/Images/Devices/iPhone/11_gray_pro.png", "pack://application:,,,/Images/Devices/iPhone/ios13_1125x2436.jpg");
					case IosDeviceModel.D79AP2:
						return new DeviceImageParts(88, 79, "pack://application:,,,/Images/Devices/iPhone/11_silver_pro.png", "pack://application:,,,/Images/Devices/iPhone/ios13_1125x2436.jpg");
					case IosDeviceModel.D83AP:
						return new DeviceImageParts(88, 79, "pack://application:,,,/Images/Devices/iPhone/11_gold_pro.png", "pack://application:,,,/Images/Devices/iPhone/ios13_1125x2436.jpg");
					case IosDeviceModel.D79AP3:
						return new DeviceImageParts(88, 79, "pack://application:,,,/Images/Devices/iPhone/11_gray_pro.png", "pack://application:,,,/Images/Devices/iPhone/ios13_1125x2436.jpg");
					case IosDeviceModel.D83AP3:
					case IosDeviceModel.D83AP4:
						return new DeviceImageParts(88, 79, "pack://application:,,,/Images/Devices/iPhone/11_silver_pro.png", "pack://application:,,,/Images/Devices/iPhone/ios13_1125x2436.jpg");
					case IosDeviceModel.D83AP1:
						return new DeviceImageParts(88, 79, "pack://application:,,,/Images/Devices/iPhone/11_gold_pro.png", "pack://application:,,,/Images/Devices/iPhone/ios13_1125x2436.jpg");
					case IosDeviceModel.D83AP2:
						return new DeviceImageParts(88, 79, "pack://application:,,,/Images/Devices/iPhone/11_green_pro.png", "pack://application:,,,/Images/Devices/iPhone/ios13_1125x2436.jpg");
					// The pro max mockups keep margins 88 and 79, the same as the pro mockups
					// above, but switch the screenshot to ios13_1242x2688.jpg.
					case IosDeviceModel.D79APp:
						return new DeviceImageParts(88, 79, "pack://application:,,,/Images/Devices/iPhone/11_gray_pro_max.png", "pack://application:,,,/Images/Devices/iPhone/ios13_1242x2688.jpg");
					case IosDeviceModel.D79APp3:
						return new DeviceImageParts(88, 79, "pack://application:,,,/Images/Devices/iPhone/11_gray_pro_max.png", "pack://application:,,,/Images/Devices/iPhone/ios13_1242x2688.jpg");
					case IosDeviceModel.D79APp1:
					case IosDeviceModel.D83APp1:
						return new DeviceImageParts(88, 79, "pack://application:,,,/Images/Devices/iPhone/11_silver_pro_max.png", "pack://application:,,,/Images/Devices/iPhone/ios13_1242x2688.jpg");
					case IosDeviceModel.D79APp2:
					case IosDeviceModel.D83APp2:
						return new DeviceImageParts(88, 79, "pack://application:,,,/Images/Devices/iPhone/11_gold_pro_max.png", "pack://application:,,,/Images/Devices/iPhone/ios13_1242x2688.jpg");
					case IosDeviceModel.D83APp:
						return new DeviceImageParts(88, 79, "pack://application:,,,/Images/Devices/iPhone/11_green_pro_max.png", "pack://application:,,,/Images/Devices/iPhone/ios13_1242x2688.jpg");
					// Unlisted iPhone models get 11_silver_pro_max.png, the same values as the
					// D79APp1 and D83APp1 case.
					default:
						return new DeviceImageParts(88, 79, "pack://application:,,,/Images/Devices/iPhone/11_silver_pro_max.png", "pack://application:,,,/Images/Devices/iPhone/ios13_1242x2688.jpg");
				}
			}
			else
			{
				// Reached for any device type other than iPodTouch, iPad and iPhone. It returns
				// exactly the iPhone default, so an unexpected type still gets an iPhone mockup
				// rather than null.
				return new DeviceImageParts(88, 79, "pack://application:,,,/Images/Devices/iPhone/11_silver_pro_max.png", "pack://application:,,,/Images/Devices/iPhone/ios13_1242x2688.jpg");
			}
		}
	}
}
