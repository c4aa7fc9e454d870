from google.protobuf import descriptor
DESCRIPTOR = descriptor.FileDescriptor(name='other.proto',
  serialized_pb='\n\x0bother.proto\x12\x0csample.other\x1a\x0csample.proto"*\n\x06Holder\x12 \n\x05outer\x18\x01 \x01(\x0b2\x11.sample.pkg.Outer')
