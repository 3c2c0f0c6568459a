// The project's generated Easy Save 2 handler for VitaSaveEntry: its three byte lists in order.
public class ES2UserType_VitaSaveEntry : ES2Type
{
	public ES2UserType_VitaSaveEntry() : base(typeof(VitaSaveEntry)) { }

	public override void Write(object obj, ES2Writer writer)
	{
		VitaSaveEntry data = (VitaSaveEntry)obj;
		writer.Write(data.saveData);
		writer.Write(data.saveInfo);
		writer.Write(data.saveImage);
	}

	public override object Read(ES2Reader reader)
	{
		VitaSaveEntry data = new VitaSaveEntry();
		data.saveData = reader.ReadList<byte>();
		data.saveInfo = reader.ReadList<byte>();
		data.saveImage = reader.ReadList<byte>();
		return data;
	}
}
