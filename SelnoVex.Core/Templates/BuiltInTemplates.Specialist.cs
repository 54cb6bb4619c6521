/*
 * Builds the stock label layouts as static factory methods. Each public method starts a
 * LabelDocument with Doc, Sheet or EdgeSheet and then appends elements to its Elements list in a
 * fixed order. Positions and sizes are given in the label's own coordinates. Text carries brace
 * tokens such as {product} or {price|money}, which stay in the layout to be filled from data
 * fields. The FNSKU layouts on the single label and the 24-up sheet share FnskuElements, which
 * derives their geometry from the label size.
 */
using SelnoVex.Core.Model;using SelnoVex.Core.Templates;
namespace SelnoVex.Core.Templates;
public static partial class BuiltInTemplates{
/// <summary>
/// The QR code sits at x 61 and is 13 wide, so it ends at 74 on the 76-wide stock. The text columns
/// end at 59, leaving a 2-unit gap. The warnings box starts at x 11, beside the icon at 3 to 9, and
/// at y 28, below the QR code.
/// </summary>
public static LabelDocument GpsrLabel(){var d=Doc("Product safety label (GPSR)","Retail",76,51,Gpsr);d.Elements.Add(T("Product","{product}",3,2,56,6,10,bold:true,fit:TextFit.WrapAndShrink));d.Elements.Add(T("Model","Model {model}  ·  Batch {batch}",3,8,56,4,7));d.Elements.Add(Wrap("Maker","{maker}, {maker_address}",3,12.5,56,7,6.5));d.Elements.Add(Wrap("EU contact","{eu_contact}",3,20,56,7,6.5));d.Elements.Add(Icon("warning",3,28,6));d.Elements.Add(Wrap("Warnings","{warnings}",11,28,62,12,7,bold:true));d.Elements.Add(T("Web","Safety info: {web}",3,44,56,4.5,6.5));d.Elements.Add(Qr("https://{web}",61,2,13));return d;}
/// <summary>
/// The divider runs from x 4 to 36, which centres it on the 40-wide label under the size box at y 2
/// to 14.
/// </summary>
public static LabelDocument TextileCare(){var d=Doc("Textile care & fibre label","Clothing & gifts",40,60,Textiles);d.Elements.Add(T("Size","{size}",2,2,36,12,26,bold:true,align:TextAlign.Center));d.Elements.Add(Line(4,15,32));d.Elements.Add(Wrap("Fibre","{fibre}",3,17,34,9,8.5,bold:true,align:TextAlign.Center));d.Elements.Add(Wrap("Care","{care}",3,27,34,19,7.5,align:TextAlign.Center));d.Elements.Add(T("Made in","{made_in}",3,47,34,4.5,7,align:TextAlign.Center));d.Elements.Add(T("SKU","{sku}",3,53,34,4.5,6.5,align:TextAlign.Center));return d;}
/// <summary>
/// The corner radius is set on Stock after Doc returns, so only this layout gets rounded corners.
/// The text after the pipe in the best-before token is a .NET date format pattern.
/// </summary>
public static LabelDocument HoneyJar(){var d=Doc("Honey jar label","Food",70,50,Honey);d.Stock.CornerRadiusMm=4;d.Elements.Add(T("Type","{type}",3,3,64,10,16,bold:true,align:TextAlign.Center));d.Elements.Add(T("Weight","{weight} ℮",3,14,64,7,12,bold:true,align:TextAlign.Center));d.Elements.Add(Wrap("Origin","{origin}",3,22,64,7,8,align:TextAlign.Center));d.Elements.Add(T("Best before","Best before {today+730|dd MMM yyyy}  ·  Batch {batch}",3,30,64,5,7.5,align:TextAlign.Center));d.Elements.Add(Wrap("Producer","{producer}",3,37,64,9,7,align:TextAlign.Center));return d;}
/// <summary>
/// The count box covers y 3 to 21, and the text column starts at x 22 beside it. The divider at y
/// 23 therefore clears both.
/// </summary>
public static LabelDocument EggBox(){var d=Doc("Egg box label","Food",76,51,Eggs);d.Elements.Add(T("Count","{count}",3,3,18,18,34,bold:true,align:TextAlign.Center));d.Elements.Add(T("Type","{type}",22,4,51,9,14,bold:true,fit:TextFit.WrapAndShrink));d.Elements.Add(T("Class","{class}  ·  {size}",22,13,51,6,9));d.Elements.Add(Line(3,23,70));d.Elements.Add(T("Packed","Packed {today|dd/MM/yyyy}",3,25,70,5,8.5));d.Elements.Add(T("Best before","Best before {today+28|dd MMM}",3,30.5,70,6,11,bold:true));d.Elements.Add(T("Fridge","Keep refrigerated after purchase",3,37,70,4.5,7.5));d.Elements.Add(T("Producer","Producer {code}  ·  {producer}",3,43,70,5,7));return d;}
/// <summary>
/// The unpasteurised badge is passed through Only together with the field name unpasteurised, which
/// is the same field the badge text shows.
/// </summary>
public static LabelDocument CheeseLabel(){var d=Doc("Cheese label","Food",58,40,Cheese);d.Elements.Add(T("Name","{name}",2,1.5,54,7,11,bold:true,fit:TextFit.WrapAndShrink));d.Elements.Add(T("Milk","{milk}  ·  Contains MILK",2,8.5,54,4.5,7.5));d.Elements.Add(Only(Badge("Unpasteurised","{unpasteurised}",2,13.5,54,5,7,"#000000","#FFFFFF"),"unpasteurised"));d.Elements.Add(T("Weight","{weight}  ·  £{price_kg}/kg",2,19.5,54,4.5,8));d.Elements.Add(T("Use by","Use by {today+14|dd/MM}",2,24.5,30,4.5,8,bold:true));d.Elements.Add(T("Price","{price|money}",32,24,24,8,15,bold:true,align:TextAlign.Right,fit:TextFit.ShrinkToFit));d.Elements.Add(T("Fridge","Keep refrigerated",2,33,30,4,7));return d;}
public static LabelDocument MinceLabel(){var d=Doc("Mince label","Food",58,40,Mince);d.Elements.Add(T("Name","{name}",2,1.5,54,7,12,bold:true));d.Elements.Add(T("Fat","{fat}",2,9,54,5,9,bold:true));d.Elements.Add(Wrap("Ratio","{ratio}",2,14.5,54,7,7));d.Elements.Add(T("Weight","{weight}  ·  {origin}",2,21.5,54,4,7.5));d.Elements.Add(T("Use by","Use by {today+2|dd/MM}",2,28,30,5,9,bold:true));d.Elements.Add(T("Price","{price|money}",32,26,24,9,15,bold:true,align:TextAlign.Right,fit:TextFit.ShrinkToFit));d.Elements.Add(T("Fridge","Keep refrigerated below 5°C",2,34,29,4,6.5));return d;}
public static LabelDocument OpenedOn(){var d=Doc("Opened on / use within","Small",50,25,Opened);d.Elements.Add(T("Item","{item}",2,1.5,46,5.5,9,bold:true));d.Elements.Add(T("Opened","OPENED {today|ddd dd/MM}",2,7.5,46,5,9));d.Elements.Add(Badge("Discard","USE WITHIN {days} DAYS",2,13,46,5.5,8,"#000000","#FFFFFF"));d.Elements.Add(T("Initials","By ____  ({initials})",2,19.5,46,4.5,7));return d;}
public static LabelDocument HamperContents(){var d=Doc("Hamper / gift box contents","Clothing & gifts",100,100,Hampers);d.Elements.Add(Icon("gift",4,4,12));d.Elements.Add(T("Title","{title}",19,4,77,12,18,bold:true));d.Elements.Add(Line(4,19,92));d.Elements.Add(T("Inside","INSIDE",4,21,50,5,8,bold:true));d.Elements.Add(Wrap("Contents","{contents}",4,27,92,38,11));d.Elements.Add(Wrap("Allergens","{allergens}",4,67,92,10,9,bold:true));d.Elements.Add(T("Best before","Best before {best_before}",4,79,50,6,9));d.Elements.Add(T("Price","{price|money}",56,84,40,12,22,bold:true,align:TextAlign.Right,fit:TextFit.ShrinkToFit));return d;}

/// <summary>
/// The margin is 4% of the width, but never less than 1.5. The vertical bands are fractions of the
/// height: the barcode takes 0.55, the title starts at 0.6 and the condition at 0.84, and together
/// they reach 0.98. For a 50 × 25 label, the margin is 2, so the barcode is 46 wide and 13.75 high,
/// ending at 14.75 just before the title at 15. For 63.5 × 33.9, the margin is 2.54 and the barcode
/// is 58.42 wide.
/// </summary>
static void FnskuElements(LabelDocument d,double w,double h){double m=System.Math.Max(1.5,w*0.04);d.Elements.Add(new BarcodeElement{Name="FNSKU",Data="{fnsku}",Symbology=Symbology.Code128,X=m,Y=1,W=w-2*m,H=h*0.55,ModuleDots=2,ShowText=true,FitWidth=true});d.Elements.Add(Wrap("Title","{title}",m,h*0.6,w-2*m,h*0.24,6.5));d.Elements.Add(T("Condition","{condition}",m,h*0.84,w-2*m,h*0.14,7,bold:true));}
public static LabelDocument FnskuLabel(){var d=Doc("FBA product label (FNSKU)","Logistics",50,25,Fnsku);FnskuElements(d,50,25);return d;}
public static LabelDocument A4Fnsku24(){var d=Sheet("A4 FBA labels (24-up)",63.5,33.9,Fnsku,A4(3,8,12.90,7.21,66.04,33.9));FnskuElements(d,63.5,33.9);return d;}
/// <summary>
/// This layout places its elements by hand instead of calling FnskuElements, so changes to that
/// helper do not reach it. The margins are 5 on each side of the 70 width. The bands run 3 to 17,
/// 18 to 24 and 24 to 28, inside the 29.7 height.
/// </summary>
public static LabelDocument A4Fnsku30(){var d=EdgeSheet("A4 FBA labels (30-up)",70,29.7,3,10,Fnsku);d.Elements.Add(new BarcodeElement{Name="FNSKU",Data="{fnsku}",Symbology=Symbology.Code128,X=5,Y=3,W=60,H=14,ModuleDots=2,ShowText=true,FitWidth=true});d.Elements.Add(Wrap("Title","{title}",5,18,60,6,6.5));d.Elements.Add(T("Condition","{condition}",5,24,60,4,7,bold:true));return d;}

/// <summary>
/// The layout is centred on x 50.8, half of 101.6. The heart is 20 wide at 40.8 and the QR code is
/// 34 wide at 33.8, so both are centred on that line. The offer box spans 10 to 91.6 and y 124 to
/// 144. The offer and code text sit 2 inside it on each side, and the code ends at y 142.
/// </summary>
public static LabelDocument ThankYouInsert(){var d=Doc("Thank-you packing insert","Logistics",101.6,152.4,ThankYou);d.Elements.Add(Icon("heart",40.8,8,20,"#C62828"));d.Elements.Add(T("Heading","{heading}",5,31,91.6,18,34,bold:true,align:TextAlign.Center,fit:TextFit.ShrinkToFit));d.Elements.Add(Wrap("Message","{message}",8,52,85.6,22,12,align:TextAlign.Center));d.Elements.Add(T("Review","Enjoyed it? Leave us a review",5,77,91.6,7,11,bold:true,align:TextAlign.Center));d.Elements.Add(Qr("https://{review_url}",33.8,85,34));d.Elements.Add(Box(10,124,81.6,20,0.5,r:3));d.Elements.Add(T("Offer","{offer}",12,125.5,77.6,7,11,align:TextAlign.Center));d.Elements.Add(T("Code","Code: {code}",12,133,77.6,9,16,bold:true,align:TextAlign.Center,fit:TextFit.ShrinkToFit));return d;}

/// <summary>
/// The right-hand column runs from x 56 to 73 and holds the QR code above the shelf number. Both
/// the QR code and the bottom barcode encode {order_no}, so either one identifies the order.
/// </summary>
public static LabelDocument ClickCollect(){var d=Doc("Click & collect label","Logistics",76,51,Collect);d.Elements.Add(Badge("Badge","CLICK & COLLECT",3,2.5,50,7,11,"#000000","#FFFFFF"));d.Elements.Add(T("Customer","{customer}",3,11,50,7,13,bold:true,fit:TextFit.WrapAndShrink));d.Elements.Add(T("Order","{order_no}",3,19,50,8,15,bold:true));d.Elements.Add(T("Items","{items}",3,28,50,5,8));d.Elements.Add(T("Collect","Collect from {collect_from}",3,34,50,5,8.5));d.Elements.Add(T("Shelf label","SHELF",56,30,17,4,7,bold:true,align:TextAlign.Center));d.Elements.Add(T("Shelf","{shelf}",56,34,17,12,22,bold:true,align:TextAlign.Center));d.Elements.Add(Qr("{order_no}",56,2.5,17));d.Elements.Add(B("{order_no}",Symbology.Code128,3,40,50,9,1,false));return d;}
public static LabelDocument ScanForInfo(){var d=Doc("Scan for full info (QR)","Small",40,25,InfoQr);d.Elements.Add(Qr("https://{url}",1.5,2,21));d.Elements.Add(Wrap("Text","Scan for ingredients & allergens",24,2,15,13,7,bold:true));d.Elements.Add(Wrap("Name","{name}",24,15.5,15,8,5.5));return d;}
/// <summary>
/// The background is added before the text and covers the whole 50 × 15 stock. Its line colour
/// matches its fill and its stroke is 0, so no visible border sets it apart.
/// </summary>
public static LabelDocument PharmacyWarning(){var d=Doc("Pharmacy warning stickers","Pharmacy",50,15,Warnings);d.Stock.CornerRadiusMm=1;d.Elements.Add(new ShapeElement{Name="Background",Shape=ShapeKind.Rectangle,X=0,Y=0,W=50,H=15,Filled=true,FillColor="#FFD54F",LineColor="#FFD54F",StrokeMm=0});d.Elements.Add(T("Warning","{warning|upper}",2,1.5,46,12,9,bold:true,align:TextAlign.Center,fit:TextFit.WrapAndShrink));return d;}

/// <summary>
/// The IMEI barcode is built directly rather than through a helper because it sets TextSizePt to 6,
/// which the other barcode calls here do not pass.
/// </summary>
public static LabelDocument DeviceLabel(){var d=Doc("Phone / device label","Repairs",50,25,Devices);d.Elements.Add(T("Job","{job_no}",2,1,22,5.5,10,bold:true,fit:TextFit.ShrinkToFit));d.Elements.Add(T("Date","In {date_in}",25,1,23,5.5,7,align:TextAlign.Right,fit:TextFit.ShrinkToFit));d.Elements.Add(T("Device","{device}  ·  {customer}",2,6.5,46,4.5,7.5));d.Elements.Add(new BarcodeElement{Name="IMEI",Data="{imei}",Symbology=Symbology.Code128,X=2,Y=11.5,W=46,H=12.5,ModuleDots=1,ShowText=true,FitWidth=true,TextSizePt=6});return d;}
/// <summary>
/// Doc is called without a data-field argument here, and the sticker text is fixed, with no brace
/// tokens.
/// </summary>
public static LabelDocument RecyclingSticker(){var d=Doc("Battery / electrical recycling sticker","Repairs",40,20);d.Elements.Add(Icon("recycle",1.5,3,13));d.Elements.Add(Wrap("Text","Do not put in household waste. Recycle at an electrical / battery collection point.",16,2,22.5,16,6.5,bold:true,align:TextAlign.Left));return d;}
/// <summary>
/// The badge and the tick icon use the same green colour value.
/// </summary>
public static LabelDocument InspectionTag(){var d=Doc("Inspection due tag","Office",50,30,Inspections);d.Elements.Add(Badge("Pass","INSPECTED",2,1.5,30,6,9,"#2E7D32","#FFFFFF"));d.Elements.Add(Icon("tick",37,1,8,"#2E7D32"));d.Elements.Add(T("Equipment","{equipment}",2,9,46,5,8.5,bold:true));d.Elements.Add(T("Asset","Asset {asset}",2,14,46,4,7));d.Elements.Add(T("Checked","Checked {today|dd/MM/yyyy}  ·  by {by}",2,18.5,46,4,7));d.Elements.Add(T("Next","NEXT DUE {today+365|MMM yyyy}",2,23.5,46,5,9,bold:true));return d;}
/// <summary>
/// The headline is built as a TextElement directly because it needs a background colour, a text
/// colour and vertical alignment. None of the T calls in these layouts pass those settings. It
/// spans the full 70 width from the top edge.
/// </summary>
public static LabelDocument ShelfTalker(){var d=Doc("Shelf talker","Retail",70,40,Talkers);d.Elements.Add(new TextElement{Name="Headline",Text="{headline}",X=0,Y=0,W=70,H=10,FontSizePt=14,Bold=true,Align=TextAlign.Center,VAlign=VerticalAlign.Middle,Fit=TextFit.ShrinkToFit,BackgroundColor="#C62828",TextColor="#FFFFFF"});d.Elements.Add(T("Name","{name}",3,12,64,7,11,bold:true,align:TextAlign.Center,fit:TextFit.WrapAndShrink));d.Elements.Add(T("Message","{message}",3,19.5,64,5,8,align:TextAlign.Center));d.Elements.Add(T("Price","{price|money}",3,25.5,64,13,24,bold:true,align:TextAlign.Center,fit:TextFit.ShrinkToFit));return d;}

/// <summary>
/// The price here uses the pence format, where the other price tokens use money. The barcode is
/// EAN13 on the left, 32 wide, and the price column starts at x 38 beside it.
/// </summary>
public static LabelDocument A4Multi24(){var d=EdgeSheet("A4 multipurpose 24-up (70 × 37)",70,37,3,8,Groceries);d.Elements.Add(T("Name","{name}",4,3,62,6,10,bold:true,fit:TextFit.WrapAndShrink));d.Elements.Add(B("{barcode}",Symbology.EAN13,4,11,32,22,1,true));d.Elements.Add(T("Price","{price|pence}",38,13,28,14,22,bold:true,align:TextAlign.Right,fit:TextFit.ShrinkToFit));d.Elements.Add(T("Size right","{size}",38,28,28,4,7,align:TextAlign.Right,fit:TextFit.ShrinkToFit));return d;}
}
