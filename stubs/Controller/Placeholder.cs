namespace DRAVEVIO.Robotics.Paint.Clients.Rapid { class P1{} }
